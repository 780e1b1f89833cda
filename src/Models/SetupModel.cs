/*
 * Holds application setup values: supervisor identity, font names per report kind, document
 * numbering, and a signature image.
 */
using System;

namespace Chicklist.Models
{
    public class SetupModel
    {
        public int SetupId { get; set; }
        public string? SupervisorName { get; set; }
        public string? LicenseNumber { get; set; }
        public string? FontName_SummaryReport { get; set; }
        public string? StepSupervisionLogFont { get; set; }
        public string? StepChecklistFont { get; set; }
        public string? TradeSupervisionLogFont { get; set; }
        public string? TradeChecklistFont { get; set; }
        public string? FontName_DailySupervisionLog { get; set; }
        /// <summary>
        /// Defaults to 1, so a new setup uses document numbers unless told otherwise.
        /// </summary>
        public int UseDocumentNumber { get; set; } = 1;
        public string? DocumentNumberPrefix { get; set; }
        /// <summary>
        /// Raw image bytes; null when no signature is stored.
        /// </summary>
        public byte[]? SignatureImage { get; set; }
        public string? SignatureFileName { get; set; }
        public DateTime? SignatureImageUpdatedAt { get; set; }
        public DateTime? CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }
}
