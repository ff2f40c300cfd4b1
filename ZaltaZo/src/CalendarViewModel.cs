/*
 * Keeps a calendar grid in step with the meetings and tasks list shown under it. Choosing a month
 * or week loads one MeetingsTasksViewModel per day into _lists and marks each grid cell with
 * whether that day has items. Choosing a day copies that day's preloaded items into the shared
 * MeetingsTasks view model. Nothing loads until the view model first becomes visible, and refresh
 * messages are ignored while it is hidden. The grid's mode, month or week, decides how days map to
 * cells and to indexes in _lists.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ZaltaZo
{
	public class CalendarViewModel : BaseViewModel
	{
      /// <summary>
      /// Used here only to build CalendarVM.
      /// </summary>
      private int _type;
      /// <summary>
      /// One entry per loaded day, in date order: in month mode index i is day i+1 of the month; in
      /// week mode index 0 holds the date d computed in MonthSelected.
      /// </summary>
      private List<MeetingsTasksViewModel> _lists;
      private bool _isVisibleViewModel = false;
      /// <summary>
      /// Makes the first time the view becomes visible load the selected month; later shows only
      /// toggle the child's visibility.
      /// </summary>
      private bool _isFirstTime = true;
      public bool IsVisibleViewModel
      {
         get { return _isVisibleViewModel; }
         // Visibility is forwarded to MeetingsTasks so both show and hide together; the first load
         // runs after the flag is set because MonthSelected returns early while IsVisibleViewModel
         // is false.
         set
         {
            SetPropertyInterface(ref _isVisibleViewModel, value);
            if (_isVisibleViewModel)
            {
               MeetingsTasks.IsVisibleViewModel = true;
               if (_isFirstTime)
               {
                  MonthSelected(this.CalendarVM.DateSelected);
                  _isFirstTime = false;
               }
            }
            else
            {
               MeetingsTasks.IsVisibleViewModel = false;
            }
         }
      }
      public CalendarThereIsDataViewModel CalendarVM { get; private set; }
      public MeetingsTasksViewModel MeetingsTasks { get; private set; } 
      public CalendarViewModel(int type)
      {
         _type = type;
         this.CalendarVM = new CalendarThereIsDataViewModel(_type);
         // The grid's commands are routed back here, so a tap on a day or a month change reloads
         // through DateSelected and MonthSelected.
         this.CalendarVM.DateSelectedCommand = new Command<DateTime>(date => { DateSelected(date); });
         this.CalendarVM.MonthChangedCommand = new Command<DateTime>(date => { MonthSelected(date); });
         // Single shared view model that displays the chosen day's items; the per-day view models
         // in _lists only hold data.
         this.MeetingsTasks = new MeetingsTasksViewModel(MeetingsTasksTypeViewEnum.Calendar, string.Empty);
         _lists = new List<MeetingsTasksViewModel>();
         SubcribedEvents();
      }
      public override void SubcribedEvents()
      {
         // Any MeetingsTasksViewModel sending this message triggers RefreshView; the sender object
         // is not used.
         MessagingCenter.Subscribe<MeetingsTasksViewModel>(this, "MeetingsTasksRefreshView", RefreshView);
         this.MeetingsTasks.SubcribedEvents();
      }
      /// <summary>
      /// Rebuilds the month or week first and then reselects the date, because DateSelected reads
      /// from the freshly filled _lists.
      /// </summary>
      public void RefreshView(Object objDb)
      {
         if (IsVisibleViewModel)
         {
            MonthSelected(this.CalendarVM.DateSelected);
            DateSelected(this.CalendarVM.DateSelected);
         }
      }
      public override void UnsubcribedEvents()
      {
         MessagingCenter.Unsubscribe<MeetingsTasksViewModel>(this, "MeetingsTasksRefreshView");
         this.MeetingsTasks.UnsubcribedEvents();
      }
      /// <summary>
      /// Maps a date to its position in _lists: in month mode the 5th gives 4; in week mode the
      /// list is searched for an exact DateList match, time included, and 0 is returned when none
      /// matches.
      /// </summary>
      private int IndexDay(DateTime date)
      {
         if (this.CalendarVM.IsForMonth)
            return date.Day-1;
         if (this.CalendarVM.IsForWeek)
         {
            for (int i = 0; i < _lists.Count; i++)
               if (_lists[i].DateList == date)
                  return i;
            return 0;
         }
         return 0;
      }
      private void DateSelected(DateTime date)
      {
         // The date is stored even while hidden, so the first load after becoming visible uses it.
         this.CalendarVM.DateSelected = date;
         this.MeetingsTasks.DateList = date;
         if (!IsVisibleViewModel)
            return;
         // No load happens here: items come from the per-day view model MonthSelected filled, so
         // day 12 in month mode reads _lists[11].
         if (this.CalendarVM.IsForMonth)
            this.MeetingsTasks.LoadFromList(_lists[this.CalendarVM.DateSelected.Day - 1].MeetingsTasks);
         else if (this.CalendarVM.IsForWeek)
            this.MeetingsTasks.LoadFromList(_lists[IndexDay(this.CalendarVM.DateSelected)].MeetingsTasks);
      }
      private void MonthSelected(DateTime date)
      {
         if (!IsVisibleViewModel)
            return;
         // Each rebuild starts from an empty list so indexes stay aligned with days.
         _lists.Clear();
         if (this.CalendarVM.IsForMonth)
         {
            int days = DateTime.DaysInMonth(date.Year, date.Month);
            DateTime dateOne = new DateTime(date.Year, date.Month, 1);
            // col is the grid cell of the 1st, so day i+1 sits in ThereIsData[col + i]; with the
            // 1st in cell 3, the 10th is cell 12.
            int col = this.CalendarVM.GetColumn(dateOne);
            for (int i = 0; i < days; i++)
            {
               MeetingsTasksViewModel mTViewModel = new MeetingsTasksViewModel(MeetingsTasksTypeViewEnum.Calendar, string.Empty);
               mTViewModel.DateList = dateOne.AddDays(i);
               mTViewModel.LoadList(mTViewModel.DateList);
               // Cells in State_Full keep their state and only update HasData; other cells switch
               // between State_Up and State_Down depending on whether the day has items.
               if (this.CalendarVM.ThereIsData[col + i].StateDay == CalendarThereIsData.StateDayTypeEnum.State_Full)
                  this.CalendarVM.ThereIsData[col + i].HasData = mTViewModel.MeetingsTasks.Count > 0;
               else if (mTViewModel.MeetingsTasks.Count > 0)
               {
                  this.CalendarVM.ThereIsData[col + i].StateDay = CalendarThereIsData.StateDayTypeEnum.State_Up;
                  this.CalendarVM.ThereIsData[col + i].HasData = true;
               }
               else
               {
                  this.CalendarVM.ThereIsData[col + i].StateDay = CalendarThereIsData.StateDayTypeEnum.State_Down;
                  this.CalendarVM.ThereIsData[col + i].HasData = false;
               }
               _lists.Add(mTViewModel);
            }
         }
         else if (this.CalendarVM.IsForWeek)
         {
            int col = this.CalendarVM.GetColumn(date);
            int indCol = this.CalendarVM.GetDayIndex(date);
            // Number of cells from col to the end of a 7-cell row; the loop covers cells col
            // through 6.
            int colOutput = 7-col;
            // d is the selected date stepped back (indCol - col) days, with its time of day
            // cleared.
            DateTime d = date.AddDays(-1 * (indCol - col)).Date;
            for (int i = col; i < colOutput+col; i++)
            {
               DateTime dateS = d.AddDays(i - col);
               // Set before the month check, so after a break LastDay is the first cell outside
               // the month.
               this.CalendarVM.LastDay = i;
               // The week is cut at the end of d's month: later days are neither loaded nor
               // marked, so _lists may hold fewer than seven entries.
               if (dateS.Month != d.Month)
                  break;
               else
               {
                  MeetingsTasksViewModel mTViewModel = new MeetingsTasksViewModel(MeetingsTasksTypeViewEnum.Calendar, string.Empty);
                  mTViewModel.DateList = dateS;
                  mTViewModel.LoadList(dateS);
                  if (this.CalendarVM.ThereIsData[i].StateDay == CalendarThereIsData.StateDayTypeEnum.State_Full)
                     this.CalendarVM.ThereIsData[i].HasData = mTViewModel.MeetingsTasks.Count > 0;
                  else if (mTViewModel.MeetingsTasks.Count > 0)
                  {
                     this.CalendarVM.ThereIsData[i].StateDay = CalendarThereIsData.StateDayTypeEnum.State_Up;
                     this.CalendarVM.ThereIsData[i].HasData = true;
                  }
                  else
                  {
                     this.CalendarVM.ThereIsData[i].StateDay = CalendarThereIsData.StateDayTypeEnum.State_Down;
                     this.CalendarVM.ThereIsData[i].HasData = false;
                  }
                  _lists.Add(mTViewModel);
               }
            }
         }
      }
   }
}
