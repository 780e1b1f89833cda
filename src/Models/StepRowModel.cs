/*
 * One check row of a round. ResultText maps IsCompliant both ways for display: 1 is "적합", 0 is
 * "부적합", null is "". Setting any other string, such as "", stores null.
 */
namespace Chicklist.Models
{
    // 차수의 점검 행 (결과: 1 적합 / 0 부적합 / null 미점검)
    public class StepRowModel
    {
        public int CLStepId { get; set; }
        public int ChecklistItemStepId { get; set; }
        public string ReviewCategory { get; set; } = "";
        public string ReviewDetail { get; set; } = "";
        public string WorkTypeName { get; set; } = "";
        public int? IsCompliant { get; set; }
        public string ActionRequired { get; set; } = "";

        public string ResultText
        {
            get => IsCompliant switch { 1 => "적합", 0 => "부적합", _ => "" };
            set => IsCompliant = value switch { "적합" => 1, "부적합" => 0, _ => null };
        }
    }
}
