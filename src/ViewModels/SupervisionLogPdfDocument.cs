// 임시 골격: 해당 이슈에서 채움
using System.Collections.Generic;
using Chicklist.Models;
using QuestPDF.Infrastructure;

namespace Chicklist.ViewModels
{
    public class SupervisionLogPdfDocument : IDocument
    {
        public SupervisionLogPdfDocument(List<LogItemModel> items, ProjectModel project, string fontName, bool showDocNum, bool showPageNum) { }
        public void Compose(IDocumentContainer container) { }
        public DocumentMetadata GetMetadata() => DocumentMetadata.Default;
    }
}
