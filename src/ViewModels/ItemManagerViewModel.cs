/*
 * Backs the item-management window, which edits three master lists: step check items, trade check
 * items and weather entries. Each list loads from the shared database helper. Deleting a row flags
 * it, and rows that already have a database id move into a per-list holding list. SaveAll turns
 * picked names into ids, writes each list with its held deletions inside one SQLite transaction,
 * then reloads everything, which also empties the holding lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Chicklist.Data;
using Chicklist.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Data.Sqlite;

namespace Chicklist.ViewModels
{
    /// <summary>
    /// 항목 관리: 단계별 점검항목, 공종별 점검항목, 날씨 마스터 편집
    /// </summary>
    public partial class ItemManagerViewModel : ObservableObject
    {
        /// <summary>
        /// Shared helper instance. Lookups, loads and saves all go through it, and its connection
        /// string opens the save transaction.
        /// </summary>
        private readonly DatabaseHelper _db = DatabaseHelper.Instance;

        public ObservableCollection<StepItemModel> StepItems { get; } = new();
        public ObservableCollection<TradeItemModel> TradeItems { get; } = new();
        public ObservableCollection<WeatherInfoModel> WeatherItems { get; } = new();

        // 삭제 표시된 기존 행: 화면 목록에서는 빠지지만 저장 때 함께 기록
        private readonly List<StepItemModel> _deletedStepItems = new();
        private readonly List<TradeItemModel> _deletedTradeItems = new();
        private readonly List<WeatherInfoModel> _deletedWeatherItems = new();

        // 콤보박스 선택 목록
        public List<string> StageNames { get; }
        public List<string> SupervisionTypes { get; }
        public List<string> WorkTypes { get; }
        public List<string> MainDisciplines { get; }
        public List<string> Disciplines { get; }
        public List<string> SubDisciplines { get; }
        public List<string> ContentCategories { get; }

        [ObservableProperty] private StepItemModel? _selectedStepItem;
        [ObservableProperty] private TradeItemModel? _selectedTradeItem;
        [ObservableProperty] private WeatherInfoModel? _selectedWeather;

        public ItemManagerViewModel()
        {
            // The lookup lists are read once here. Reload refreshes only the three editable lists,
            // so lookup changes show up only in a new instance.
            StageNames = _db.LoadStageNames();
            SupervisionTypes = _db.LoadSupervisionTypes();
            WorkTypes = _db.LoadWorkTypes();
            MainDisciplines = _db.LoadMainDisciplines();
            Disciplines = _db.LoadDisciplines();
            SubDisciplines = _db.LoadSubDisciplines();
            ContentCategories = _db.LoadContentCategories();
            Reload();
        }

        private void Reload()
        {
            // The holding lists are cleared before reloading so that deletions already saved, or
            // discarded by a reload, are never sent again.
            _deletedStepItems.Clear();
            _deletedTradeItems.Clear();
            _deletedWeatherItems.Clear();
            StepItems.Clear();
            foreach (var item in _db.LoadStepItems()) StepItems.Add(item);
            TradeItems.Clear();
            foreach (var item in _db.LoadTradeItems()) TradeItems.Add(item);
            WeatherItems.Clear();
            foreach (var item in _db.LoadWeatherInfo()) WeatherItems.Add(item);
        }

        [RelayCommand]
        private void AddStepItem()
        {
            var item = new StepItemModel();
            StepItems.Add(item);
            SelectedStepItem = item;
        }

        [RelayCommand]
        private void AddTradeItem()
        {
            var item = new TradeItemModel();
            TradeItems.Add(item);
            SelectedTradeItem = item;
        }

        [RelayCommand]
        private void AddWeather()
        {
            var item = new WeatherInfoModel();
            WeatherItems.Add(item);
            SelectedWeather = item;
        }

        [RelayCommand]
        private void DeleteStepItem()
        {
            if (SelectedStepItem is not { } item) return;
            item.IsDeleted = 1;
            // Only rows that already have a database id are kept for the save. A row added in this
            // session and deleted again simply disappears.
            if (item.ItemId != 0) _deletedStepItems.Add(item);
            StepItems.Remove(item);
        }

        [RelayCommand]
        private void DeleteTradeItem()
        {
            if (SelectedTradeItem is not { } item) return;
            item.IsDeleted = 1;
            if (item.ItemId != 0) _deletedTradeItems.Add(item);
            TradeItems.Remove(item);
        }

        [RelayCommand]
        private void DeleteWeather()
        {
            if (SelectedWeather is not { } item) return;
            item.IsDeleted = 1;
            if (item.WeatherId != 0) _deletedWeatherItems.Add(item);
            WeatherItems.Remove(item);
        }

        /// <summary>
        /// 세 목록(삭제 표시 행 포함)을 한 트랜잭션으로 저장하고 다시 불러온다
        /// </summary>
        public void SaveAll()
        {
            // 단계별 항목: 선택한 이름으로 ID 설정
            foreach (var item in StepItems)
            {
                // The display names picked in the grid are turned into ids before saving. A
                // missing name is looked up as an empty string.
                item.StageNameId = _db.LoadStageNameIdByName(item.StageName ?? "");
                item.SupervisionTypeId = _db.LoadSupervisionTypeIdByName(item.SupervisionTypeName ?? "");
                item.WorkTypeId = _db.LoadWorkTypeIdByName(item.WorkTypeName ?? "");
            }

            // The connection and transaction are disposed when this block ends. If any save throws
            // before Commit, disposing the uncommitted transaction rolls back all three lists
            // together.
            using (var conn = new SqliteConnection(_db.ConnectionString))
            {
                conn.Open();
                using var transaction = conn.BeginTransaction();
                _db.SaveStepItems(StepItems.Concat(_deletedStepItems).ToList(), conn, transaction);
                _db.SaveTradeItems(TradeItems.Concat(_deletedTradeItems).ToList(), conn, transaction);
                _db.SaveWeatherInfo(WeatherItems.Concat(_deletedWeatherItems).ToList(), conn, transaction);
                transaction.Commit();
            }
            // Runs only after a successful commit. If an exception occurs, the grids and held
            // deletions stay as edited, so the user can retry.
            Reload();
        }

        [RelayCommand]
        private void Save()
        {
            try
            {
                // Any failure from SaveAll lands in the catch below and is shown as a message
                // instead of escaping the command.
                SaveAll();
                CustomMessageBox.Show("저장되었습니다.", "저장 완료", CustomMessageBox.MessageBoxType.Info);
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"저장 실패:\n{ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        [RelayCommand]
        private void Close(Window window) => window?.Close();
    }
}
