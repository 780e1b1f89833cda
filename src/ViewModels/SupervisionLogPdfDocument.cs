/*
 * Renders a batch of supervision log entries as one A4 QuestPDF document, with one page definition
 * per entry. For each entry, Compose sets a header (title and optional document number), a content
 * column and an optional footer. ComposeContent stacks an overview table, the checked-items table,
 * two free-text blocks and the signature table. Each section is filled from that entry plus the
 * shared project. All entries share one container, so page numbers run through the whole document.
 */
using System.Collections.Generic;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Chicklist.Models;

namespace Chicklist.ViewModels
{
    /// <summary>
    /// 감리일지 출력 문서: 일지 한 건마다 페이지(한 벌)를 구성합니다.
    /// </summary>
    public class SupervisionLogPdfDocument : IDocument
    {
        private readonly List<LogItemModel> _items;
        private readonly ProjectModel _project;
        private readonly string _fontName;
        private readonly bool _showDocNum;
        private readonly bool _showPageNum;

        public SupervisionLogPdfDocument(List<LogItemModel> items, ProjectModel project, string fontName, bool showDocNum, bool showPageNum)
        {
            // A null list becomes empty, in which case Compose adds no pages at all.
            _items = items ?? new List<LogItemModel>();
            _project = project;
            _fontName = fontName;
            _showDocNum = showDocNum;
            _showPageNum = showPageNum;
        }

        public DocumentMetadata GetMetadata() => DocumentMetadata.Default;

        /// <summary>
        /// PDF 문서 구성 진입점 (일지마다 새 페이지, 쪽 번호는 이어짐)
        /// </summary>
        public void Compose(IDocumentContainer container)
        {
            // Each entry gets its own page definition, so every log starts on a new page even when
            // the previous one ended part way down.
            foreach (var item in _items)
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(1.5f, Unit.Centimetre);
                    page.DefaultTextStyle(x => x.FontFamily(_fontName).FontSize(9));

                    // The lambdas capture the foreach variable, which C# gives a fresh copy per
                    // iteration, so each page renders its own entry.
                    page.Header().Element(c => ComposeHeader(c, item));
                    page.Content().Element(c => ComposeContent(c, item));

                    if (_showPageNum)
                    {
                        // The numbers count across the whole document. For example, page 2 of a
                        // five-page file shows - 2 / 5 -, whichever log that page belongs to.
                        page.Footer().AlignCenter().Text(x =>
                        {
                            x.Span("- ");
                            x.CurrentPageNumber();
                            x.Span(" / ");
                            x.TotalPages();
                            x.Span(" -");
                        });
                    }
                });
            }
        }

        /// <summary>
        /// 상단: 제목과 문서번호
        /// </summary>
        private void ComposeHeader(IContainer container, LogItemModel item)
        {
            container.PaddingBottom(15).Column(col =>
            {
                if (_showDocNum)
                    col.Item().AlignRight().Text($"문서번호: {item.DocumentNumber ?? ""}").FontSize(8);
                col.Item().AlignCenter().Text("감리일지").FontSize(22).Bold();
            });
        }

        /// <summary>
        /// 본문: 개요, 감리 내용, 특이사항, 지적사항 및 조치, 서명
        /// </summary>
        private void ComposeContent(IContainer container, LogItemModel item)
        {
            container.Column(col =>
            {
                // Each section is a separate table, so column layouts are independent. Only the
                // last section has no bottom padding.
                col.Item().PaddingBottom(12).Table(t => ComposeOverviewTable(t, item));
                col.Item().PaddingBottom(12).Table(t => ComposeTradeTable(t, item));
                col.Item().PaddingBottom(12).Table(t => ComposeTextBlock(t, "특이사항", item.SpecialNote));
                col.Item().PaddingBottom(12).Table(t => ComposeTextBlock(t, "지적사항 및 조치", item.IssueAndAction));
                col.Item().Table(t => ComposeSignTable(t, item));
            });
        }

        private static IContainer HeaderStyle(IContainer container)
        {
            return container
                .Border(0.5f)
                .Background(Colors.Grey.Lighten3)
                .Padding(3)
                .AlignCenter()
                .AlignMiddle();
        }

        private static IContainer ValueStyle(IContainer container)
        {
            return container
                .Border(0.5f)
                .MinHeight(22)
                .Padding(4)
                .AlignLeft()
                .AlignMiddle();
        }

        /// <summary>
        /// 개요: 사업명 / 일자, 날씨 / 동
        /// </summary>
        private void ComposeOverviewTable(TableDescriptor table, LogItemModel item)
        {
            table.ColumnsDefinition(columns =>
            {
                columns.ConstantColumn(80);
                columns.RelativeColumn();
                columns.ConstantColumn(80);
                columns.RelativeColumn();
            });

            table.Cell().Element(HeaderStyle).Text("사 업 명").SemiBold();
            // The project name spans the three columns after its label, so the date and weather
            // cells form the second row.
            table.Cell().ColumnSpan(3).Element(ValueStyle).Text(_project?.ProjectName ?? "");

            table.Cell().Element(HeaderStyle).Text("일 자").SemiBold();
            table.Cell().Element(ValueStyle).Text(item.IssuedDate ?? "");
            table.Cell().Element(HeaderStyle).Text("날 씨").SemiBold();
            table.Cell().Element(ValueStyle).Text(item.Weather ?? "");

            table.Cell().Element(HeaderStyle).Text("동").SemiBold();
            // A null or empty building name prints as a dash.
            table.Cell().ColumnSpan(3).Element(ValueStyle).Text(string.IsNullOrEmpty(item.BuildingName) ? "-" : item.BuildingName);
        }

        /// <summary>
        /// 감리 내용: 공종별 체크리스트 항목 다음에 직접 입력 항목
        /// </summary>
        private static void ComposeTradeTable(TableDescriptor table, LogItemModel item)
        {
            table.ColumnsDefinition(columns =>
            {
                columns.ConstantColumn(30);
                columns.RelativeColumn(2);
                columns.RelativeColumn(2);
                columns.RelativeColumn(4);
            });

            table.Cell().ColumnSpan(4).Element(HeaderStyle).Text("감리 내용").SemiBold();
            table.Cell().Element(HeaderStyle).Text("No").SemiBold();
            table.Cell().Element(HeaderStyle).Text("공종").SemiBold();
            table.Cell().Element(HeaderStyle).Text("점검항목").SemiBold();
            table.Cell().Element(HeaderStyle).Text("점검내용").SemiBold();

            // One counter runs across both sources, so user rows continue the numbering: two
            // linked rows and one user row are numbered 1, 2 and 3.
            int no = 0;
            // A null collection is replaced by an empty one via target-typed new(), so the loop
            // simply runs zero times.
            foreach (var t in item.LinkedTrades ?? new())
                AddTradeRow(table, ++no, t.DisciplineDisplay, t.CheckItemName, t.CheckResult);
            foreach (var u in item.UserCLTrades ?? new())
                AddTradeRow(table, ++no, u.DisciplineAndSub, u.WorkAndCategory, u.ReviewDetail);

            // When both sources are empty, one full-width cell says there are no items instead of
            // leaving only the header rows.
            if (no == 0)
                table.Cell().ColumnSpan(4).Border(0.5f).Padding(4).AlignCenter().Text("점검 항목 없음");
        }

        private static void AddTradeRow(TableDescriptor table, int no, string discipline, string checkItem, string detail)
        {
            // The number cell sets its own border and centring instead of using ValueStyle, so it
            // has no minimum height of its own.
            table.Cell().Border(0.5f).Padding(4).AlignCenter().AlignMiddle().Text(no.ToString());
            table.Cell().Element(ValueStyle).Text(discipline ?? "");
            table.Cell().Element(ValueStyle).Text(checkItem ?? "");
            table.Cell().Element(ValueStyle).Text(detail ?? "");
        }

        /// <summary>
        /// 제목 한 줄과 내용 칸 하나로 된 표 (특이사항, 지적사항 및 조치)
        /// </summary>
        private static void ComposeTextBlock(TableDescriptor table, string title, string? text)
        {
            table.ColumnsDefinition(columns => columns.RelativeColumn());
            table.Cell().Element(HeaderStyle).Text(title).SemiBold();
            // Missing or whitespace-only text prints as a dash. The 70-point minimum height keeps
            // the box tall even for short text.
            table.Cell().Border(0.5f).MinHeight(70).Padding(5).Text(string.IsNullOrWhiteSpace(text) ? "-" : text);
        }

        /// <summary>
        /// 서명: 책임감리원, 감리원
        /// </summary>
        private static void ComposeSignTable(TableDescriptor table, LogItemModel item)
        {
            table.ColumnsDefinition(columns =>
            {
                columns.ConstantColumn(80);
                columns.RelativeColumn();
                columns.ConstantColumn(80);
                columns.RelativeColumn();
            });

            table.Cell().Element(HeaderStyle).Text("책임감리원").SemiBold();
            // Each name shares its cell with a fixed 30-point seal mark on the right, matching the
            // supervisor row in the step checklist.
            table.Cell().Element(ValueStyle).Row(row =>
            {
                row.RelativeItem().AlignCenter().Text(item.SupervisorName ?? "");
                row.ConstantItem(30).AlignRight().Text("(인)");
            });
            table.Cell().Element(HeaderStyle).Text("감 리 원").SemiBold();
            table.Cell().Element(ValueStyle).Row(row =>
            {
                row.RelativeItem().AlignCenter().Text(item.AssistantName ?? "");
                row.ConstantItem(30).AlignRight().Text("(인)");
            });
        }
    }
}
