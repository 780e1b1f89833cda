// 임시 골격: 해당 이슈에서 채움
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Chicklist.Data;
using Chicklist.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Chicklist.ViewModels
{
    public partial class SupervisionLogEditViewModel : ObservableObject
    {
        public SupervisionLogEditViewModel(LogItemModel item, ObservableCollection<string> weatherList, int projectId, string projectName) { }
        public class LinkedTradeDto { public string DisciplineDisplay { get; set; } = ""; public string CheckItemName { get; set; } = ""; public string CheckResult { get; set; } = ""; public int CLTradeId { get; set; } public string WorkType { get; set; } = ""; public int DongId { get; set; } }
        public class UserTradeModel { public string DisciplineAndSub { get; set; } = ""; public string WorkAndCategory { get; set; } = ""; public string ReviewDetail { get; set; } = ""; }
    }
}
