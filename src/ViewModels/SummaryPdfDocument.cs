/*
 * Lays out a construction supervision checklist summary as an A4 PDF with QuestPDF. The
 * constructor stores the project, supervisor, contractor and two person lists in readonly fields,
 * and every compose method reads them. Compose sets the page, then hands the header to
 * ComposeHeader and the body to ComposeContent. ComposeContent stacks three tables, each built by
 * its own method on top of the static style helpers. The supervisor and contractor tables pad
 * their person rows to at least three, so the printed form keeps its blank rows for entries
 * written by hand.
 */
using System;
using System.Collections.Generic;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Chicklist.Models;

namespace Chicklist.ViewModels
{
    /// <summary>
    /// 공종별 감리 체크리스트 총괄표 문서를 구성하는 클래스입니다.
    /// </summary>
    public class SummaryPdfDocument : IDocument
    {
        /// <summary>
        /// Any of the model fields may be null. Each read uses ?. with a fallback such as "-", ""
        /// or a blank placeholder, so a missing model prints an empty form instead of throwing.
        /// </summary>
        private readonly ProjectModel _project;
        private readonly SupervisorsModel _supervisor;
        private readonly List<DisciplineSupervisorModel> _disciplineSupervisors;
        private readonly ContractorModel _contractor;
        private readonly List<ContractorManagerModel> _contractorManagers;
        private readonly string _fontName;

        public SummaryPdfDocument(
            ProjectModel project,
            SupervisorsModel supervisor,
            List<DisciplineSupervisorModel> disciplineSupervisors,
            ContractorModel contractor,
            List<ContractorManagerModel> contractorManagers,
            string fontName = "Malgun Gothic")
        {
            _project = project;
            _supervisor = supervisor;
            // A null list is replaced with an empty one, so the later Count reads and the Math.Max
            // row padding work without null checks. A non-null list is kept by reference, so edits
            // the caller makes before rendering appear in the PDF.
            _disciplineSupervisors = disciplineSupervisors ?? new List<DisciplineSupervisorModel>();
            _contractor = contractor;
            _contractorManagers = contractorManagers ?? new List<ContractorManagerModel>();
            // Becomes the default font family for all page text, set in Compose through
            // DefaultTextStyle.
            _fontName = fontName;
        }

        /// <summary>
        /// PDF 문서 구성 진입점
        /// </summary>
        public void Compose(IDocumentContainer container)
        {
            // There is only one page descriptor. QuestPDF flows long content onto further pages
            // and repeats the header and footer on each of them.
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(1.5f, Unit.Centimetre);
                page.DefaultTextStyle(x => x.FontFamily(_fontName).FontSize(9));

                page.Header().Element(ComposeHeader);
                page.Content().Element(ComposeContent);

                // The page number and total are filled in during layout, producing text such as
                // "(페이지 1 / 2)".
                page.Footer().AlignRight().Text(x =>
                {
                    x.Span("(페이지 ");
                    x.CurrentPageNumber();
                    x.Span(" / ");
                    x.TotalPages();
                    x.Span(")");
                });
            });
        }

        /// <summary>
        /// 문서 상단 제목 영역 구성
        /// </summary>
        private void ComposeHeader(IContainer container)
        {
            // The bottom padding of 20 separates the title from the first table.
            container.PaddingBottom(20).Column(col =>
            {
                col.Item().AlignCenter().Text("공종별 감리 체크리스트 총괄표").FontSize(22).Bold();
            });
        }

        /// <summary>
        /// 문서 본문 구성 (표 3개) * 새로운 공종별 감리 총괄표 양식
        /// </summary>
        private void ComposeContent(IContainer container)
        {
            // The tables stack top to bottom in this order. Only the first two get bottom padding,
            // so the last table ends at the content edge.
            container.Column(col =>
            {
                // 1. 사업 개요 테이블
                col.Item().PaddingBottom(20).Table(ComposeProjectOverviewTable);

                // 2. 감리 책임자 테이블
                col.Item().PaddingBottom(20).Table(ComposeSupervisorTable);

                // 3. 시공자 테이블
                col.Item().Table(ComposeContractorTable);
            });
        }

        /// <summary>
        /// 카테고리 열 공용 스타일
        /// </summary>
        private static IContainer CategoryStyle(IContainer container)
        {
            // This style has no padding, unlike HeaderStyle and ValueStyle, because it is used
            // only for the tall row-spanned category cell whose text sits in the middle.
            return container
                .Border(0.5f)
                .Background(Colors.Grey.Lighten3)
                .AlignCenter()
                .AlignMiddle();
        }

        /// <summary>
        /// 일반 헤더 셀 스타일
        /// </summary>
        private static IContainer HeaderStyle(IContainer container)
        {
            return container
                .Border(0.5f)
                .Background(Colors.Grey.Lighten4)
                .Padding(3)
                .AlignCenter()
                .AlignMiddle();
        }

        /// <summary>
        /// 값 셀 스타일
        /// </summary>
        private static IContainer ValueStyle(IContainer container)
        {
            // MinHeight lets a row grow past 28 when the value holds several lines, such as the
            // two-line owner block or the three-line schedule.
            return container
                .Border(0.5f)
                .MinHeight(28)
                .Padding(5)
                .AlignLeft()
                .AlignMiddle();
        }

        /// <summary>
        /// 값 셀 스타일 (고정 높이, 패딩 없음 - 합성 셀용)
        /// </summary>
        private static IContainer CompositeValueStyle(IContainer container)
        {
            // The fixed height keeps every composite cell the same size. These cells stack a small
            // label over a value, so all padded and dynamic rows line up evenly.
            return container
                .Border(0.5f)
                .Height(28);
        }

        /// <summary>
        /// 문서 메타데이터 반환
        /// </summary>
        public DocumentMetadata GetMetadata()
        {
            // No title, author or other metadata is set beyond QuestPDF's defaults.
            return DocumentMetadata.Default;
        }

        /// <summary>
        /// 사업 개요 테이블 (전체 6행 * 5열: 카테고리/라벨/값/라벨/값)
        /// </summary>
        private void ComposeProjectOverviewTable(TableDescriptor table)
        {
            // The two constant columns are 40 and 80 points wide, and the two relative columns
            // split the remaining width equally.
            table.ColumnsDefinition(columns =>
            {
                columns.ConstantColumn(40);     // 카테고리 열 (병합됨)
                columns.ConstantColumn(80);     // 라벨 열
                columns.RelativeColumn();       // 값 열
                columns.ConstantColumn(80);     // 라벨 열
                columns.RelativeColumn();       // 값 열
            });

            // 행1: 사업개요 | 사 업 명 | 값(colSpan 3)
            table.Cell().RowSpan(6).Element(CategoryStyle).Text("사업\n개요").SemiBold();

            table.Cell().Element(HeaderStyle).Text("사 업 명").SemiBold();
            // With no project the text becomes " (허가번호:  )", because ProjectName interpolates as
            // empty and PermitNumber falls back to a single space.
            table.Cell().ColumnSpan(3).Element(ValueStyle).Text($"{_project?.ProjectName} (허가번호: {_project?.PermitNumber ?? " "})");

            // 행2: 건축관계자(헤더) | 값(colspan 3)
            table.Cell().Element(HeaderStyle).Text("건축관계자").SemiBold();
            table.Cell().ColumnSpan(3).Element(ValueStyle).Column(innerCol =>
            {
                innerCol.Item().Text("1) 건축주: " + (_project?.ArchitecturalOwner ?? "-"));
                innerCol.Item().Text("2) 설계자: " + (_project?.Architect ?? "-"));
            });

            // 행3: 사업일정(헤더) | 값(colspan 3)
            table.Cell().Element(HeaderStyle).Text("사업일정").SemiBold();
            table.Cell().ColumnSpan(3).Element(ValueStyle).Column(ComposeProjectSchedule);

            // 행4~5: 사업규모, 계약 공사감리 기간, 연면적, 층수
            table.Cell().Element(HeaderStyle).Text("사업규모").SemiBold();
            table.Cell().Element(ValueStyle).Text(_project?.ProjectScale ?? "-");
            table.Cell().Element(HeaderStyle).Text("계약 공사감리 기간").SemiBold().LetterSpacing(-0.2f);
            // The range is printed whenever the start date exists, so a missing end date leaves
            // the text after "~" empty. Without a start date only "-" is shown.
            table.Cell().Element(ValueStyle).Text(_project?.ContractPeriodStart != null
                ? $"{_project?.ContractPeriodStart?.ToString("yyyy.MM.dd")} ~ {_project?.ContractPeriodEnd?.ToString("yyyy.MM.dd")}" : "-");
            table.Cell().Element(HeaderStyle).Text("연 면 적").SemiBold();
            // The unit is always appended, so a missing area prints "0 ㎡" instead of "-".
            table.Cell().Element(ValueStyle).Text((_project?.TotalArea ?? "0") + " ㎡");
            table.Cell().Element(HeaderStyle).Text("층 수").SemiBold();
            table.Cell().Element(ValueStyle).Text(_project?.Floors ?? "-");

            // 행6: 주용도, 주구조
            table.Cell().Element(HeaderStyle).Text("주 용 도").SemiBold();
            table.Cell().Element(ValueStyle).Text(_project?.MainPurpose ?? "-");
            table.Cell().Element(HeaderStyle).Text("주 구 조").SemiBold();
            table.Cell().Element(ValueStyle).Text(_project?.MainStructure ?? "-");
        }

        /// <summary>
        /// Fills the schedule cell of the overview table's third row with three numbered lines. A
        /// missing date prints a dotted placeholder shaped like the "yyyy. MM. dd." format, so it
        /// can be filled in by hand.
        /// </summary>
        void ComposeProjectSchedule(ColumnDescriptor innerCol)
        {
            innerCol.Item().Text("1) 허가일: " + (_project?.PermitDate != null ?
                (_project?.PermitDate!.Value.ToString("yyyy. MM. dd.")) : "    .    .    ."));
            innerCol.Item().Text("2) 착공일: " + (_project?.StartDate != null ?
                (_project?.StartDate!.Value.ToString("yyyy. MM. dd.")) : "    .    .    ."));
            innerCol.Item().Text("3) 준공예정일: " + (_project?.PlannedCompletionDate != null ?
                (_project?.PlannedCompletionDate!.Value.ToString("yyyy. MM. dd.")) : "    .    .    ."));
        }


        /// <summary>
        /// 감리 책임자 테이블 (감독 + 별지1,2,3 통합) - 6열 구조
        /// 열: 카테고리(40px) | 라벨(80px) | 값(가변) | 값(가변) | 값(가변) | 값(가변)
        /// 감리업무 종류(colspan 4) → 감리자 카테고리 영역(병합 셀)
        /// </summary>
        private void ComposeSupervisorTable(TableDescriptor table)
        {
            // This uses six columns instead of five, because each person row splits the value area
            // into name, period and discipline parts of different spans.
            table.ColumnsDefinition(columns =>
            {
                columns.ConstantColumn(40);     // 카테고리 열
                columns.ConstantColumn(80);     // 라벨 열
                columns.RelativeColumn();       // 값 열
                columns.RelativeColumn();       // 값 열
                columns.RelativeColumn();       // 값 열
                columns.RelativeColumn();       // 값 열
            });

            // 행 1: "감리업무 종류구분" 라벨(colspan 2) + 값(colspan 4)
            table.Cell().ColumnSpan(2).Element(HeaderStyle).Text("감리업무 종류구분").SemiBold();

            // A null project, a null id or any value other than 1–3 all give "미정".
            string svcTypeName = _project?.SupervisionTypeId switch
            {
                1 => "비상주감리",
                2 => "상주감리",
                3 => "책임상주감리",
                _ => "미정"
            };
            table.Cell().ColumnSpan(4).Element(ValueStyle).Text(svcTypeName);

            // 행2: 카테고리(세로 병합) | 감리자(헤더) | 성명 | 자격번호
            int supCount = Math.Max(_disciplineSupervisors.Count, 3);

            // The span covers the supervisor row, the lead responsible row, supCount person rows
            // and the closing inspection-period row. For example, supCount 3 gives RowSpan 6. The
            // first row, "감리업무 종류구분", sits above this and spans columns 1–2 itself.
            table.Cell().RowSpan((uint)(3 + supCount)).Element(CategoryStyle).Text("감리자").SemiBold();
            table.Cell().Element(HeaderStyle).Text("감리자").SemiBold();
            table.Cell().ColumnSpan(2).Element(CompositeValueStyle).Column(col =>
            {
                col.Item().PaddingLeft(2).Text("성명").FontSize(8);
                col.Item().PaddingTop(5).Row(row =>
                {
                    // The left padding of 40 balances the 40-point seal column on the right, so
                    // the name stays visually centred.
                    row.RelativeItem().PaddingLeft(40).AlignCenter().Text(_supervisor?.SupervisorName ?? "").FontSize(9);
                    row.ConstantItem(40).PaddingRight(5).AlignRight().Text("(인)").FontSize(9);
                });
            });
            // The license number fills columns 5–6, completing the five columns the category cell
            // leaves open.
            table.Cell().ColumnSpan(2).Element(CompositeValueStyle).Column(col =>
            {
                col.Item().PaddingLeft(2).Text("자격번호").FontSize(8);
                col.Item().PaddingTop(5).AlignCenter().Text(_supervisor?.LicenseNumber ?? "").FontSize(9);
            });

            // 행3: 총괄 감리 책임자(헤더 - LetterSpacing 적용), 이하 이름 | 빈 칸
            table.Cell().Element(HeaderStyle).Text("총괄 감리 책임자").SemiBold().LetterSpacing(-0.2f);
            table.Cell().ColumnSpan(2).Element(CompositeValueStyle).Column(col =>
            {
                col.Item().PaddingLeft(2).Text("성명").FontSize(8);
                col.Item().PaddingTop(5).AlignCenter().Text(_supervisor?.ResponsiblePerson ?? "").FontSize(9);
            });
            // This empty two-column cell fills columns 5–6. Without it the next row's cells would
            // shift left into this row.
            table.Cell().ColumnSpan(2).Element(CompositeValueStyle).Text("");

            // 행4 ~ (3 + supervisorCount): 감리자 별지(동적)
            for (int i = 0; i < supCount; i++)
            {
                // Index positions past the list length become null, so the padding rows render
                // labels with empty values.
                DisciplineSupervisorModel? ds = (i < _disciplineSupervisors.Count) ? _disciplineSupervisors[i] : null;

                table.Cell().Element(HeaderStyle).Text("건축사보\n(공종별 감리 책임자)").SemiBold().LetterSpacing(-0.2f);

                // Each person row uses 1 + 1 + 2 + 1 value columns, so together with the label
                // cell it fills columns 2–6 exactly.
                table.Cell().Element(CompositeValueStyle).Column(col =>
                {
                    col.Item().PaddingLeft(2).Text("성명").FontSize(8);
                    col.Item().PaddingTop(5).AlignCenter().Text(ds?.SupervisorName ?? "").FontSize(9);
                });

                // When a supervisor exists but has no start date, the text still contains " ~ "
                // followed by the end date. Only a padding row gets an empty string.
                string? dsPeriod = ds != null ? ds.SupervisionStartDate?.ToString("yyyy.MM.dd") + " ~ " + ds.SupervisionEndDate?.ToString("yyyy.MM.dd") : "";
                table.Cell().ColumnSpan(2).Element(CompositeValueStyle).Column(col =>
                {
                    col.Item().PaddingLeft(2).Text("참여기간").FontSize(8);
                    col.Item().PaddingTop(5).AlignCenter().Text(dsPeriod ?? "").FontSize(9);
                });
                table.Cell().Element(CompositeValueStyle).Column(col =>
                {
                    col.Item().PaddingLeft(2).Text("참여공종").FontSize(8);
                    col.Item().PaddingTop(5).AlignCenter().Text(ds?.DisciplineName ?? "").FontSize(9);
                });
            }

            // 점검기간 행
            table.Cell().Element(HeaderStyle).Text("점검기간").SemiBold();

            // The period text is empty without a contract start date. The day count comes from
            // ContractPeriodDaysFormatted and falls back to two spaces, giving " (   일간)".
            string totalPeriod = _project?.ContractPeriodStart != null ? _project.ContractPeriodStart?.ToString("yyyy. MM. dd.") + " ~ " + _project?.ContractPeriodEnd?.ToString("yyyy. MM. dd.") : "";
            table.Cell().ColumnSpan(4).Element(CompositeValueStyle).AlignMiddle().AlignCenter().Text(totalPeriod + $" ( {_project?.ContractPeriodDaysFormatted ?? "  "} 일간)");

        }

        /// <summary>
        /// 시공자 테이블 (별지4 통합) - 6열 구조
        /// 열: 카테고리(40px) | 라벨(80px) | 값(가변) | 값(가변) | 값(가변) | 값(가변)
        /// 시공자 카테고리 영역(병합 셀) | 입력 데이터
        /// </summary>
        private void ComposeContractorTable(TableDescriptor table)
        {
            // The column layout matches the supervisor table, so the two tables line up vertically
            // on the page.
            table.ColumnsDefinition(columns =>
            {
                columns.ConstantColumn(40);     // 카테고리 열
                columns.ConstantColumn(80);     // 라벨 열
                columns.RelativeColumn();       // 값 열
                columns.RelativeColumn();       // 값 열
                columns.RelativeColumn();       // 값 열
                columns.RelativeColumn();       // 값 열
            });

            // The row count is padded to at least three, as in the supervisor table.
            int contractorManagerCount = Math.Max(_contractorManagers.Count, 3);

            // 행1: "시공자" 카테고리(세로 병합) | 시공자 라벨 | 성명(상호)(colspan 2)
            table.Cell().RowSpan((uint)(3 + contractorManagerCount)).Element(CategoryStyle).Text("시공자").SemiBold();
            table.Cell().Element(HeaderStyle).Text("시공자").SemiBold();
            table.Cell().ColumnSpan(2).Element(CompositeValueStyle).Column(c =>
            {
                c.Item().PaddingLeft(2).Text("성명(상호)").FontSize(8);
                c.Item().PaddingTop(5).Row(row =>
                {
                    row.RelativeItem().PaddingLeft(40).AlignCenter().Text(_contractor?.ContractorName ?? "").FontSize(9);
                    row.ConstantItem(40).PaddingRight(5).AlignRight().Text("(인)").FontSize(9);
                });
            });

            // 등록번호(colspan 2)
            table.Cell().ColumnSpan(2).Element(CompositeValueStyle).Column(c =>
            {
                c.Item().PaddingLeft(2).Text("등록번호").FontSize(8);
                c.Item().PaddingTop(5).AlignCenter().Text(_contractor?.RegistrationNumber ?? "").FontSize(9);
            });

            // 행2: 총괄 시공 책임자
            table.Cell().Element(HeaderStyle).Text("총괄 시공 책임자").SemiBold().LetterSpacing(-0.2f);
            table.Cell().ColumnSpan(2).Element(CompositeValueStyle).Column(c =>
            {
                c.Item().PaddingLeft(2).Text("성명").FontSize(8);
                c.Item().PaddingTop(5).AlignCenter().Text(_contractor?.ResponsiblePerson ?? "").FontSize(9);
            });
            table.Cell().ColumnSpan(2).Element(CompositeValueStyle).Text("");

            // 행3~: 시공 관리자 별지 (동적)
            for (int i = 0; i < contractorManagerCount; i++)
            {
                ContractorManagerModel? manager = (i < _contractorManagers.Count) ? _contractorManagers[i] : null;

                table.Cell().Element(HeaderStyle).Text("공종별\n시공 관리자").SemiBold();
                table.Cell().Element(CompositeValueStyle).Column(c =>
                {
                    c.Item().PaddingLeft(2).Text("성명").FontSize(8);
                    // Unlike the supervisor rows, a padding row adds no value item at all, so only
                    // the "성명" label appears.
                    if (manager != null) c.Item().PaddingTop(5).AlignCenter().Text(manager.ManagerName ?? "").FontSize(9);
                });

                // The value is empty both when there is no manager and when the manager has no
                // start date. In either case the value line is skipped below.
                string? mPeriod = manager?.ParticipationStartDate != null
                    ? manager.ParticipationStartDate?.ToString("yyyy.MM.dd") + " ~ " + manager.ParticipationEndDate?.ToString("yyyy.MM.dd")
                    : "";
                table.Cell().ColumnSpan(2).Element(CompositeValueStyle).Column(c =>
                {
                    // Here the label carries the top padding of 5 and the value has none, which is
                    // the reverse of the other composite cells.
                    c.Item().PaddingTop(5).PaddingLeft(2).Text("참여기간").FontSize(8);
                    if (!string.IsNullOrEmpty(mPeriod)) c.Item().AlignCenter().Text(mPeriod).FontSize(9);
                });

                table.Cell().Element(CompositeValueStyle).Column(c =>
                {
                    c.Item().PaddingLeft(2).Text("참여공종").FontSize(8);
                    if (manager != null) c.Item().PaddingTop(5).AlignCenter().Text(manager.DisciplineName ?? "").FontSize(9);
                });
            }

            table.Cell().Element(HeaderStyle).Text("점검기간").SemiBold();
            // Without an inspection start date, a blank year/month/day template is printed for
            // handwriting. With a start date but no end date, only the text after "~" is empty.
            string totalInspPeriod = _contractor?.InspectionStartDate != null ? _contractor.InspectionStartDate?.ToString("yyyy. MM. dd.") + " ~ " + _contractor?.InspectionEndDate?.ToString("yyyy. MM. dd.") : "      년   월   일 ~       년   월   일";
            // Two spaces keep the parentheses spaced out when no day count can be computed.
            string days = "  ";
            if (_contractor?.InspectionStartDate != null && _contractor?.InspectionEndDate != null)
            {
                // The count is inclusive of both ends: start on the 1st and end on the 10th gives
                // 9 + 1 = 10. An end date one day before the start gives 0.
                days = ((_contractor.InspectionEndDate.Value - _contractor.InspectionStartDate.Value).Days + 1).ToString();
            }
            // The period text and day count share one four-column cell, centred in both
            // directions.
            table.Cell().ColumnSpan(4).Element(CompositeValueStyle).AlignMiddle().AlignCenter().Text(totalInspPeriod + $" ( {days} 일간)");
        }
    }
}
