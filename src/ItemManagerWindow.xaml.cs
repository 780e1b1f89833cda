/*
 * Code-behind for the item manager window; it only loads its XAML.
 */
using System.Windows;

namespace Chicklist
{
    public partial class ItemManagerWindow : Window
    {
        public ItemManagerWindow()
        {
            InitializeComponent();
        }
    }
}
