/*
 * Lays out a printable inspection checklist with QuestPDF's fluent API. Each inner list of
 * TradeItemModel is one inspection sheet and becomes its own page set: a header, a content column
 * and an optional page-number footer. The header, the overview table and the signature table read
 * only the sheet's first item, while the item table lists every item in order. The constructor
 * drops empty sheets so that sheet[0] always exists during Compose. Constructor options choose the
 * font and whether the document number and page numbers appear.
 */
using System.Collections.Generic;
using System.Linq;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Chicklist.Models;

namespace Chicklist.ViewModels
{
    /// <summary>
    /// 공종별 감리 체크리스트 출력 문서: 점검표(같은 점검일 + 동 + 공종의 항목들)마다 한 벌의 쪽.
    /// </summary>
    public class TradeChecklistPdfDocument : IDocument
    {
        private readonly List<List<TradeItemModel>> _sheets;
        private readonly ProjectModel _project;
        private readonly string _fontName;
        private readonly bool _showDocNum;
        private readonly bool _showPageNum;

        public TradeChecklistPdfDocument(List<List<TradeItemModel>> sheets, ProjectModel project, string fontName = "Malgun Gothic",
                                         bool showDocNum = true, bool showPageNum = true)
        {
            // A null sheets argument gives an empty list, so Compose adds no pages. Empty sheets
            // are removed here because ComposeHeader and ComposeContent both read sheet[0].
            _sheets = sheets?.Where(s => s.Any()).ToList() ?? new List<List<TradeItemModel>>();
            _project = project;
            _fontName = fontName;
            _showDocNum = showDocNum;
            _showPageNum = showPageNum;
        }

        public DocumentMetadata GetMetadata() => DocumentMetadata.Default;

        public void Compose(IDocumentContainer container)
        {
            foreach (var sheet in _sheets)
            {
                // One Page call per sheet means every sheet starts on a fresh page. A long item
                // table continues onto further pages that repeat the same header.
                container.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(1.5f, Unit.Centimetre);
                    page.DefaultTextStyle(x => x.FontFamily(_fontName).FontSize(9));

                    page.Header().Element(c => ComposeHeader(c, sheet[0]));
                    page.Content().Element(c => ComposeContent(c, sheet));

                    if (_showPageNum)
                    {
                        // Page numbers run across the whole document, not per sheet. For example,
                        // if the second sheet starts on page 3 of a five-page file, its footer
                        // reads "(페이지 3 / 5)".
                        page.Footer().AlignRight().Text(x =>
                        {
                            x.Span("(페이지 ");
                            x.CurrentPageNumber();
                            x.Span(" / ");
                            x.TotalPages();
                            x.Span(")");
                        });
                    }
                });
            }
        }

        private void ComposeHeader(IContainer container, TradeItemModel first)
        {
            container.PaddingBottom(15).Column(col =>
            {
                // The document number shown is the first item's. Other items on the same sheet are
                // not consulted.
                if (_showDocNum)
                    col.Item().AlignRight().Text($"문서번호: {first.DocumentNumber}").FontSize(8);
                col.Item().AlignCenter().Text("공종별 감리 체크리스트").FontSize(20).Bold();
            });
        }

        /// <summary>
        /// These three helpers are the shared cell looks, applied through Element(...). HeaderStyle
        /// is a grey-shaded centred label. ValueStyle and CenterStyle add a 20-point minimum height
        /// and align left or centre.
        /// </summary>
        private static IContainer HeaderStyle(IContainer container) =>
            container.Border(0.5f).Background(Colors.Grey.Lighten3).Padding(3).AlignCenter().AlignMiddle();

        private static IContainer ValueStyle(IContainer container) =>
            container.Border(0.5f).MinHeight(20).Padding(3).AlignLeft().AlignMiddle();

        private static IContainer CenterStyle(IContainer container) =>
            container.Border(0.5f).MinHeight(20).Padding(3).AlignCenter().AlignMiddle();

        private void ComposeContent(IContainer container, List<TradeItemModel> sheet)
        {
            var first = sheet[0];
            container.Column(col =>
            {
                // 1. 점검 개요
                col.Item().PaddingBottom(12).Table(table =>
                {
                    // The layout has two fixed 70-point label columns and two relative value
                    // columns that split the rest equally. On A4 (595.28 pt wide) with 1.5 cm
                    // margins (42.52 pt each), 510.24 − 140 = 370.24 pt remains, so each value
                    // column is about 185 pt.
                    table.ColumnsDefinition(c =>
                    {
                        c.ConstantColumn(70);
                        c.RelativeColumn();
                        c.ConstantColumn(70);
                        c.RelativeColumn();
                    });

                    table.Cell().Element(HeaderStyle).Text("사 업 명").SemiBold();
                    // The project name spans the three remaining columns and so fills the first
                    // row alone. The six label/value pairs after it fill two pairs per row, giving
                    // three more rows. A null project prints an empty name.
                    table.Cell().ColumnSpan(3).Element(ValueStyle).Text(_project?.ProjectName ?? "");
                    table.Cell().Element(HeaderStyle).Text("점 검 일").SemiBold();
                    table.Cell().Element(ValueStyle).Text(first.IssuedDate ?? "");
                    table.Cell().Element(HeaderStyle).Text("동").SemiBold();
                    table.Cell().Element(ValueStyle).Text(first.DongName ?? "");
                    table.Cell().Element(HeaderStyle).Text("층").SemiBold();
                    table.Cell().Element(ValueStyle).Text(first.FloorInfo ?? "");
                    table.Cell().Element(HeaderStyle).Text("위 치").SemiBold();
                    table.Cell().Element(ValueStyle).Text(first.Location ?? "");
                    table.Cell().Element(HeaderStyle).Text("공 종").SemiBold();
                    table.Cell().Element(ValueStyle).Text(first.DisciplineName ?? "");
                    table.Cell().Element(HeaderStyle).Text("세부공종").SemiBold();
                    table.Cell().Element(ValueStyle).Text(first.SubDisciplineName ?? "");
                });

                // 2. 점검 항목
                col.Item().PaddingBottom(12).Table(table =>
                {
                    // Only the review-detail column is relative. It takes what the fixed columns
                    // leave: 510.24 − 260 = 250.24 pt at this page size and margin.
                    table.ColumnsDefinition(c =>
                    {
                        c.ConstantColumn(25);
                        c.ConstantColumn(55);
                        c.ConstantColumn(45);
                        c.RelativeColumn();
                        c.ConstantColumn(45);
                        c.ConstantColumn(90);
                    });

                    // The six titles fill exactly one row of the six columns, so each item below
                    // also starts on a new row with its six cells.
                    foreach (var title in new[] { "No", "업무구분", "분류", "검토내용", "결과", "비고" })
                        table.Cell().Element(HeaderStyle).Text(title).SemiBold();

                    // Numbering restarts at 1 for every sheet because the counter lives inside
                    // this sheet's content.
                    int no = 1;
                    foreach (var item in sheet)
                    {
                        table.Cell().Element(CenterStyle).Text((no++).ToString());
                        table.Cell().Element(CenterStyle).Text(item.WorkTypeName ?? "");
                        table.Cell().Element(CenterStyle).Text(item.ContentCategoryName ?? "");
                        table.Cell().Element(ValueStyle).Text(item.ReviewDetail ?? "");
                        // ResultStatus 1 prints 적합 and 0 prints 부적합. Any other value leaves the
                        // result cell blank.
                        table.Cell().Element(CenterStyle).Text(item.ResultStatus == 1 ? "적합" : item.ResultStatus == 0 ? "부적합" : "");
                        table.Cell().Element(ValueStyle).Text(item.Remark ?? "");
                    }
                });

                // 3. 서명란: 시공자 / 감리자
                col.Item().Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        // Two fixed 95-point label columns alternate with two relative name
                        // columns.
                        c.ConstantColumn(95);
                        c.RelativeColumn();
                        c.ConstantColumn(95);
                        c.RelativeColumn();
                    });

                    // Each title spans two columns, so the contractor half is on the left and the
                    // supervisor half on the right. The rows below keep that split: left label and
                    // value, then right label and value.
                    table.Cell().ColumnSpan(2).Element(HeaderStyle).Text("시 공 자").SemiBold();
                    table.Cell().ColumnSpan(2).Element(HeaderStyle).Text("감 리 자").SemiBold();

                    table.Cell().Element(HeaderStyle).Text("점검일").SemiBold();
                    table.Cell().Element(CenterStyle).Text(first.ContractorCheckDate ?? "");
                    table.Cell().Element(HeaderStyle).Text("점검일").SemiBold();
                    table.Cell().Element(CenterStyle).Text(first.SupervisorCheckDate ?? "");

                    // Each SignRow call adds four cells, which make exactly one full row of this
                    // four-column table.
                    SignRow(table, "공종별 시공 관리자", first.ManagerName, "건축사보", first.AssistantName);
                    SignRow(table, "총괄 시공 책임자", first.ContractorResponsiblePerson, "총괄 감리 책임자", first.TotalSupervisorName);
                });
            });
        }

        private static void SignRow(TableDescriptor table, string leftTitle, string? leftName, string rightTitle, string? rightName)
        {
            // Each (title, name) pair becomes one label cell and one name cell. The left pair
            // fills the contractor half and the right pair fills the supervisor half.
            foreach (var (title, name) in new[] { (leftTitle, leftName), (rightTitle, rightName) })
            {
                // A small negative letter spacing tightens these longer labels within the 95-point
                // column.
                table.Cell().Element(HeaderStyle).Text(title).SemiBold().LetterSpacing(-0.2f);
                table.Cell().Element(CenterStyle).Row(row =>
                {
                    // The name is centred in the space left after the fixed 30-point seal mark; a
                    // null name prints blank.
                    row.RelativeItem().AlignCenter().Text(name ?? "");
                    row.ConstantItem(30).AlignRight().Text("(인)");
                });
            }
        }
    }
}
