// 임시 골격: 해당 이슈에서 채움
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Chicklist.Data;
using Chicklist.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Chicklist.ViewModels
{
    public partial class TradeChecklistViewModel : ObservableObject { public TradeChecklistViewModel(ProjectModel project) { } }
}
