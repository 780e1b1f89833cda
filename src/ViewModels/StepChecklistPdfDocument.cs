/*
 * Lays out one round of the step checklist as an A4 QuestPDF document. Compose defines a single
 * page with a header, a content column and an optional footer. The header holds the title and an
 * optional document number. The content stacks three tables: project info, check items and
 * supervisor signatures. QuestPDF carries the content onto further pages when it overflows. All
 * inputs are fixed in the constructor and are only read while composing.
 */
using System.Collections.Generic;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Chicklist.Models;

namespace Chicklist.ViewModels
{
    /// <summary>
    /// 단계별 감리 체크리스트 (한 차수) 문서
    /// </summary>
    public class StepChecklistPdfDocument : IDocument
    {
        private readonly ProjectModel _project;
        private readonly StepRoundModel _round;
        private readonly List<StepRowModel> _rows;
        private readonly SupervisorsModel? _supervisor;
        private readonly string _fontName;
        private readonly bool _showDocNum;
        private readonly bool _showPageNum;

        public StepChecklistPdfDocument(ProjectModel project, StepRoundModel round, List<StepRowModel> rows,
            SupervisorsModel? supervisor, string fontName, bool showDocNum, bool showPageNum)
        {
            _project = project;
            _round = round;
            // A null row list becomes empty, so the item table then shows only its header row.
            _rows = rows ?? new List<StepRowModel>();
            _supervisor = supervisor;
            _fontName = fontName;
            _showDocNum = showDocNum;
            _showPageNum = showPageNum;
        }

        public DocumentMetadata GetMetadata() => DocumentMetadata.Default;

        public void Compose(IDocumentContainer container)
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(1.5f, Unit.Centimetre);
                // Every text element inherits this font family and the 9-point size unless it sets
                // its own size, as the title and the document number do.
                page.DefaultTextStyle(x => x.FontFamily(_fontName).FontSize(9));

                page.Header().Element(ComposeHeader);
                page.Content().Column(col =>
                {
                    col.Item().PaddingBottom(15).Table(ComposeInfoTable);
                    col.Item().PaddingBottom(15).Table(ComposeItemTable);
                    col.Item().Table(ComposeSupervisorTable);
                });

                // The footer prints the current page and the total count; on page 2 of 5 it reads
                // 2 / 5 inside the parentheses. QuestPDF resolves TotalPages after layout.
                if (_showPageNum)
                {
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

        private void ComposeHeader(IContainer container)
        {
            container.PaddingBottom(15).Column(col =>
            {
                if (_showDocNum)
                    col.Item().AlignRight().Text($"문서번호: {_round.DocumentNumber}").FontSize(8);
                col.Item().AlignCenter().Text("단계별 감리 체크리스트").FontSize(20).Bold();
            });
        }

        /// <summary>
        /// Shared look for label cells: a thin border, a light grey fill and centred text.
        /// </summary>
        private static IContainer HeaderStyle(IContainer container) =>
            container.Border(0.5f).Background(Colors.Grey.Lighten3).Padding(3).AlignCenter().AlignMiddle();

        /// <summary>
        /// Value cells keep a minimum height of 22 points, so an empty value still leaves a visible
        /// row.
        /// </summary>
        private static IContainer ValueStyle(IContainer container) =>
            container.Border(0.5f).MinHeight(22).Padding(4).AlignLeft().AlignMiddle();

        // 사업명 / 단계 / 점검기간
        private void ComposeInfoTable(TableDescriptor table)
        {
            // Two fixed 80-point label columns, with the remaining width split equally between the
            // two value columns.
            table.ColumnsDefinition(columns =>
            {
                columns.ConstantColumn(80);
                columns.RelativeColumn();
                columns.ConstantColumn(80);
                columns.RelativeColumn();
            });

            table.Cell().Element(HeaderStyle).Text("사 업 명").SemiBold();
            // The project name spans the three columns after its label and fills the first row, so
            // the next four cells form the second row.
            table.Cell().ColumnSpan(3).Element(ValueStyle).Text(_project?.ProjectName ?? "");
            table.Cell().Element(HeaderStyle).Text("단 계").SemiBold();
            table.Cell().Element(ValueStyle).Text(_round.StageName);
            table.Cell().Element(HeaderStyle).Text("점검기간").SemiBold();
            table.Cell().Element(ValueStyle).Text(_round.PeriodText);
        }

        // 점검 항목 표
        private void ComposeItemTable(TableDescriptor table)
        {
            // Two relative columns share the width left after the fixed ones in a 3:2 ratio,
            // giving review content more room than actions.
            table.ColumnsDefinition(columns =>
            {
                columns.ConstantColumn(25);     // 번호
                columns.ConstantColumn(75);     // 검토구분
                columns.RelativeColumn(3);      // 검토내용
                columns.ConstantColumn(55);     // 업무구분
                columns.ConstantColumn(45);     // 결과
                columns.RelativeColumn(2);      // 조치사항
            });

            foreach (var title in new[] { "No", "검토구분", "검토내용", "업무구분", "결과", "조치사항" })
                table.Cell().Element(HeaderStyle).Text(title).SemiBold();

            // Rows are numbered from 1 by list position, not by a stored id. Each pass adds
            // exactly six cells, which keeps every row aligned with the six header cells.
            for (int i = 0; i < _rows.Count; i++)
            {
                var row = _rows[i];
                table.Cell().Element(ValueStyle).AlignCenter().Text((i + 1).ToString());
                table.Cell().Element(ValueStyle).Text(row.ReviewCategory);
                table.Cell().Element(ValueStyle).Text(row.ReviewDetail);
                table.Cell().Element(ValueStyle).AlignCenter().Text(row.WorkTypeName);
                table.Cell().Element(ValueStyle).AlignCenter().Text(row.ResultText);
                table.Cell().Element(ValueStyle).Text(row.ActionRequired);
            }
        }

        // 감리자 (총괄표와 같은 방식: 성명 (인) / 자격번호 / 총괄 감리 책임자)
        private void ComposeSupervisorTable(TableDescriptor table)
        {
            // An 80-point label column plus two equal value columns. In the second row, the
            // responsible person's name spans both value columns.
            table.ColumnsDefinition(columns =>
            {
                columns.ConstantColumn(80);
                columns.RelativeColumn();
                columns.RelativeColumn();
            });

            table.Cell().Element(HeaderStyle).Text("감리자").SemiBold();
            // The name and the seal mark share one cell: the name takes the free width and the
            // mark a fixed 30 points on the right.
            table.Cell().Element(ValueStyle).Row(row =>
            {
                row.RelativeItem().Text("성명: " + (_supervisor?.SupervisorName ?? ""));
                row.ConstantItem(30).AlignRight().Text("(인)");
            });
            table.Cell().Element(ValueStyle).Text("자격번호: " + (_supervisor?.LicenseNumber ?? ""));
            table.Cell().Element(HeaderStyle).Text("총괄 감리 책임자").SemiBold().LetterSpacing(-0.2f);
            table.Cell().ColumnSpan(2).Element(ValueStyle).Text("성명: " + (_supervisor?.ResponsiblePerson ?? ""));
        }
    }
}
