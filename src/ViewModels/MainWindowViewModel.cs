/*
 * Backs the main window by keeping the project list loaded from checklist.db, tracking the
 * selected project and exposing commands that open modal child windows. Commands are generated
 * from the [RelayCommand] methods, and those that need a selection or an active project are gated
 * by IsProjectSelected or IsProjectActive. OnSelectedProjectChanged re-queries their CanExecute
 * whenever the selection changes. After the project manager window closes or a status change
 * succeeds, the list is reloaded and the selection cleared. Most commands catch exceptions and
 * report them through CustomMessageBox instead of letting them escape.
 */
using Chicklist.Data;
using Chicklist.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Collections.Generic;
using System;
using Microsoft.Data.Sqlite;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using System.IO;

namespace Chicklist.ViewModels
{
  public partial class MainWindowViewModel : ObservableObject
  {
    /// <summary>
    /// Created once in the constructor and also handed to the step checklist view model in
    /// CheckListStep.
    /// </summary>
    private readonly ProjectRepository _repo;

    /// <summary>
    /// The toolkit generates the public SelectedProject property from this field and calls
    /// OnSelectedProjectChanged after each change.
    /// </summary>
    [ObservableProperty]
    private ProjectModel? _selectedProject;

    /// <summary>
    /// 현재 프로젝트명 (선택 없으면 기본 문구)
    /// </summary>
    public string CurrentProjectName =>
        SelectedProject?.ProjectName ?? "(선택 없음)";

    /// <summary>
    /// Gates the trade checklist, supervision log and step checklist commands: true only when a
    /// project is selected and its Status is exactly "진행".
    /// </summary>
    private bool IsProjectActive =>
        SelectedProject != null && SelectedProject.Status == "진행";

    private bool IsProjectSelected =>
        SelectedProject != null;

    /// <summary>
    /// LoadProjectList refills this same instance rather than assigning a new collection, so
    /// existing bindings keep working.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<ProjectModel> _projectList = new ObservableCollection<ProjectModel>();

    public MainWindowViewModel()
    {
      _repo = new ProjectRepository("checklist.db");
      LoadProjectList();
    }

    public void LoadProjectList()
    {
      var projects = _repo.LoadProjectList();
      // Clearing first keeps repeated loads from duplicating entries, and a null result from the
      // repository leaves the list empty.
      ProjectList.Clear();
      if (projects != null)
      {
        foreach (var p in projects)
        {
          ProjectList.Add(p);
        }
      }
    }

    [RelayCommand]
    private void ProjectMgr()
    {
      try
      {
        var overviewVm = new ProjectOverviewViewModel();

        var projectManagerWindow = new ProjectMGR();
        projectManagerWindow.DataContext = overviewVm;

        // With nothing selected, the manager window opens without a loaded project.
        if (SelectedProject != null)
        {
          overviewVm.LoadProject(SelectedProject.ProjectId);
        }

        projectManagerWindow.ShowDialog();

        // ShowDialog blocks until the manager window closes, so this reload sees what it saved.
        // Clearing the selection then fires OnSelectedProjectChanged, which disables the
        // selection-dependent commands.
        LoadProjectList();
        SelectedProject = null;
      }
      catch (Exception ex)
      {
        CustomMessageBox.Show($"프로젝트 관리 창을 여는 중 오류 발생: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
      }
    }

    [RelayCommand(CanExecute = nameof(IsProjectSelected))]
    private void ChangeStatus()
    {
      // Relies on the IsProjectSelected gate for a non-null SelectedProject.
      string currentStatus = SelectedProject.Status;
      // "진행" becomes "종료", and any other value, including "종료", becomes "진행".
      string newStatus = (currentStatus == "진행") ? "종료" : "진행";

      string confirmMessage = $"「{SelectedProject.ProjectName}」\n상태를 '{currentStatus}'에서 '{newStatus}'(으)로 변경하시겠습니까?";

      bool isConfirmed = CustomMessageBox.Show(confirmMessage, "상태 변경 확인", CustomMessageBox.MessageBoxType.Confirm);

      if (isConfirmed)
      {
        try
        {
          // Runs only after confirmation. A false return leaves the list and selection unchanged.
          if (_repo.UpdateProjectStatus(SelectedProject.ProjectId, newStatus))
          {
            CustomMessageBox.Show($"상태가 '{newStatus}'(으)로 변경되었습니다.", "성공", CustomMessageBox.MessageBoxType.Info);
            LoadProjectList();
            SelectedProject = null;
          }
          else
          {
            CustomMessageBox.Show("데이터베이스 업데이트에 실패했습니다.", "오류", CustomMessageBox.MessageBoxType.Warning);
          }
        }
        catch (Exception ex)
        {
          CustomMessageBox.Show($"실행 중 오류 발생: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
        }
      }
    }

    /// <summary>
    /// The generated commands do not watch SelectedProject or its Status on their own, so each
    /// one's CanExecute is re-evaluated here.
    /// </summary>
    partial void OnSelectedProjectChanged(ProjectModel value)
    {
      OnPropertyChanged(nameof(CurrentProjectName));
      CheckListTradeCommand.NotifyCanExecuteChanged();
      SupervisionLogCommand.NotifyCanExecuteChanged();
      CheckListStepCommand.NotifyCanExecuteChanged();
      ProjectMgrCommand.NotifyCanExecuteChanged();
      ChangeStatusCommand.NotifyCanExecuteChanged();
      PrintCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand(CanExecute = nameof(IsProjectActive))]
    private void CheckListTrade()
    {
      try
      {
        var popup = new TradeChecklistWindow();
        var viewModel = new TradeChecklistViewModel(SelectedProject);

        popup.DataContext = viewModel;
        popup.ShowDialog();
      }
      catch (Exception ex)
      {
        CustomMessageBox.Show($"창 열기 오류: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
      }
    }

    [RelayCommand(CanExecute = nameof(IsProjectActive))]
    private void SupervisionLog()
    {
      try
      {
        var popup = new SupervisionLogWindow();
        var viewModel = new SupervisionLogViewModel(SelectedProject);
        popup.DataContext = viewModel;
        popup.ShowDialog();
      }
      catch (Exception ex)
      {
        CustomMessageBox.Show($"창 열기 오류: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
      }
    }

    [RelayCommand(CanExecute = nameof(IsProjectSelected))]
    private void Print()
    {
      try
      {
        var setupRepo = new SetupRepository("checklist.db");
        var setup = setupRepo.LoadSetup();
        // Falls back to "Malgun Gothic" when no setup is loaded or it has no summary-report font.
        string fontName = setup?.FontName_SummaryReport ?? "Malgun Gothic";

        var supDa = new SupervisorDataAccess("checklist.db");
        // A missing supervisor or contractor is replaced by a placeholder with "-" fields so the
        // report can still be built.
        var supervisor = supDa.GetSupervisorByProjectId(SelectedProject.ProjectId) ?? new SupervisorsModel { SupervisorName = "-", LicenseNumber = "-" };

        var disciplineDataAccess = new DisciplineSupervisorDataAccess("checklist.db");
        // Only discipline supervisors not flagged IsDeleted go into the report.
        var disciplineSupervisors = disciplineDataAccess.GetDisciplineSupervisorsByProjectId(SelectedProject.ProjectId).Where(d => !d.IsDeleted).ToList();

        var contractorRepo = new ContractorRepository("checklist.db");
        var contractor = contractorRepo.GetContractorsByProject(SelectedProject.ProjectId).FirstOrDefault() 
                         ?? new ContractorModel { ContractorName = "-", RegistrationNumber = "-", ProjectId = SelectedProject.ProjectId };


        var managers = new List<ContractorManagerModel>();
        // Managers are fetched only for a contractor with a positive Id. Otherwise the report gets
        // an empty manager list.
        if (contractor.Id > 0)
        {
          managers = contractorRepo.GetDisciplineManagers(contractor.Id);
        }

        // The name carries the project id and the time, e.g. project 7 printed at 14:03:05 gives
        // Summary_7_140305.pdf in the user temp folder.
        string tempPath = Path.Combine(Path.GetTempPath(), $"Summary_{SelectedProject.ProjectId}_{DateTime.Now:HHmmss}.pdf");
        var document = new SummaryPdfDocument(SelectedProject, supervisor, disciplineSupervisors, contractor, managers, fontName);
        document.GeneratePdf(tempPath);

        // Opens the generated file modally, owned by the main window.
        var viewer = new StepReportViewerWindow(tempPath)
        {
          Owner = Application.Current.MainWindow,
          Title = $"[총괄표 미리보기] {SelectedProject.ProjectName}"
        };
        viewer.ShowDialog();
      }
      catch (Exception ex)
      {
        CustomMessageBox.Show($"보고서 생성 오류: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
      }
    }

    [RelayCommand]
    private void Setup()
    {
      try
      {
        var setupWindow = new SetupWindow();
        setupWindow.ShowDialog();
      }
      catch (Exception ex)
      {
        CustomMessageBox.Show($"설정 창 열기 오류: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
      }
    }

    [RelayCommand(CanExecute = nameof(IsProjectActive))]
    private void CheckListStep()
    {
      try
      {
        // Unlike the other repositories here, which take the bare file name, this one receives a
        // full connection string.
        var stepRepo = new StepRepository($"Data Source=checklist.db;");
        var viewModel = new CLStepViewModel(stepRepo, _repo, SelectedProject.ProjectId);
        var stepWindow = new StepChecklistWindow(viewModel);
        stepWindow.ShowDialog();
      }
      catch (Exception ex)
      {
        CustomMessageBox.Show($"단계별 체크리스트 열기 실패: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
      }
    }

    [RelayCommand]
    private void OpenManager()
    {
      try
      {
        var vm = new ItemManagerViewModel();
        var win = new ItemManagerWindow { DataContext = vm };
        win.ShowDialog();
      }
      catch (Exception ex)
      {
        CustomMessageBox.Show($"항목 관리 창 열기 오류: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
      }
    }

    [RelayCommand]
    private void Close()
    {
      // Ends the whole application, not just the window bound to this view model.
      Application.Current.Shutdown();
    }

    [RelayCommand]
    private void ShowInfo()
    {
      var infoWindow = new InfoWindow();

      // Owner is set only when a main window exists, so the dialog can still open without one.
      if (Application.Current.MainWindow != null)
      {
        infoWindow.Owner = Application.Current.MainWindow;
      }

      infoWindow.ShowDialog();
    }
  }
}
