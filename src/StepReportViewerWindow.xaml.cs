using System;
using System.IO;
using System.Windows;
using Microsoft.Web.WebView2.Core;

namespace Chicklist
{
    public partial class StepReportViewerWindow : Window
    {
        private readonly string _pdfPath;

        public StepReportViewerWindow(string pdfPath)
        {
            InitializeComponent();
            _pdfPath = pdfPath;

            // 창이 로드되면 PDF 뷰어 초기화
            this.Loaded += (s, e) => {
                InitializeEdgeViewer();
            };
        }

        private async void InitializeEdgeViewer()
        {
            try
            {
                await pdfWebView.EnsureCoreWebView2Async(null);

                if (File.Exists(_pdfPath))
                {
                    pdfWebView.CoreWebView2.Navigate(new Uri(_pdfPath).AbsoluteUri);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"미리보기 로드 실패: {ex.Message}");
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e) => this.Close();
    }
}
