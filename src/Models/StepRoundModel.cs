/*
 * Summary of one step checklist round, as filled by StepRepository.GetRounds. PeriodText formats
 * both dates as yyyy-MM-dd, and a null date formats as empty, so two null dates give " ~ ".
 */
using System;

namespace Chicklist.Models
{
    // 단계별 체크리스트 차수 (목록 표시용)
    public class StepRoundModel
    {
        public int DocumentSeq { get; set; }
        public string DocumentNumber { get; set; } = "";
        public int StageNameId { get; set; }
        public string StageName { get; set; } = "";
        public DateTime? PeriodStart { get; set; }
        public DateTime? PeriodEnd { get; set; }
        public int ItemCount { get; set; }
        public string PeriodText => $"{PeriodStart:yyyy-MM-dd} ~ {PeriodEnd:yyyy-MM-dd}";
    }
}
