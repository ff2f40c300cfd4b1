/*
 * Shows a month or week calendar grid bound to a CalendarThereIsDataViewModel and reports date
 * changes through its commands. When the binding context is set, it builds CountRows rows of seven
 * hidden day cells, binds the first CountJours cells to the view model's ThereIsData items, then
 * assigns DateInitial. The DateInitial setter redraws the items through SetDate and fires
 * MonthChangedCommand and DateSelectedCommand. The tap, arrow and title handlers move the
 * selection by changing _badgeSelected and, when the view must be redrawn, by reassigning
 * DateInitial. The view model and _badgeSelected are the state shared by all these methods.
 */
using System;
using ZaltaZo.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CalendarControl : ContentView
	{
		#region Attributs privés
		/// <summary>
		/// Item currently marked with StateDay 4. Once SetDate has run in month or week mode it is
		/// no longer null. From then on the setter draws around this item's DateBadge rather than
		/// the assigned value, so the navigation handlers move its date before reassigning
		/// DateInitial.
		/// </summary>
		private CalendarThereIsData _badgeSelected;
		/// <summary>
		/// Captured in OnBindingContextChanged. The DateInitial setter, SetDate and the handlers
		/// read it without a null check, so it has to be set before any of them runs.
		/// </summary>
		private CalendarThereIsDataViewModel _calendarThereIsData;
		#endregion

		#region Constructor
		public CalendarControl()
		{
			InitializeComponent();
		}
		#endregion
		#region Propriétés de description d'objet - Data Binding
		protected override void OnBindingContextChanged()
		{
            base.OnBindingContextChanged();
            
            // The type is matched by its runtime name, so an instance of a subclass of the view
            // model is not accepted and the grid stays empty.
            if (BindingContext != null 
                && BindingContext.GetType().Name == "CalendarThereIsDataViewModel")
            {
                _calendarThereIsData = BindingContext as CalendarThereIsDataViewModel;
                
                // Star heights make the rows share the space equally. Cells go in rows i + 1,
                // leaving row 0 free, and start hidden so that cells beyond CountJours stay
                // invisible.
                for (int i = 0; i < _calendarThereIsData.CountRows; i++)
                {
                    RowDefinition rd = new RowDefinition { Height = new GridLength(1, GridUnitType.Star) };
                    gridCalendar.RowDefinitions.Add(rd);
                    for (int j = 0; j < 7; j++)
                    {
                        CalendarDay cd = new CalendarDay { VerticalOptions = LayoutOptions.Start
                            , HorizontalOptions = LayoutOptions.Center
                        };
                        TapGestureRecognizer gr = new TapGestureRecognizer();
                        // Every cell routes taps to EventDate_Tapped, which reads the tapped item
                        // from the cell's BindingContext.
                        gr.Tapped += EventDate_Tapped;
                        cd.GestureRecognizers.Add(gr);
                        cd.IsVisible = false;
                        gridCalendar.Children.Add(cd, j, i + 1);
                    }
                }
                
                // Seven grid children precede the created cells, hence the +7 offset, and item pos
                // is bound to the pos-th created cell counted row by row. Example: pos 9 is child
                // 16, in row 2, column 2.
                for (int pos = 0; pos < _calendarThereIsData.CountJours; pos++)
                {
                    gridCalendar.Children[pos + 7].BindingContext = _calendarThereIsData.ThereIsData[pos];
                    gridCalendar.Children[pos + 7].IsVisible = true;
                }
                
                // Assigning through the CLR property runs the setter, which draws the first dates
                // and fires the commands.
                DateInitial = _calendarThereIsData.DateSelected;
            }
        }
        
        protected override void OnParentSet()
        {
            base.OnParentSet();
            
            // When the control is detached, every grid child drops its gesture recognizers, so the
            // cells no longer hold recognizers wired to this control's handlers.
            if (Parent == null && gridCalendar != null)
            {
                foreach (var element in gridCalendar.Children)
                {
                    element.GestureRecognizers.Clear();
                }
            }
        }
        
        public CalendarThereIsDataViewModel ThereIsDataViewModel { get { return _calendarThereIsData; } }
		#endregion
		#region BindableProperty
		/// <summary>
		/// DateTime.Now is evaluated once, when the static field is initialised. The
		/// propertyChanged callback is empty, so a value pushed by a binding through SetValue is
		/// stored without a redraw. Only assignments through the DateInitial property run the
		/// setter logic.
		/// </summary>
		public static readonly BindableProperty DateInitialProperty = BindableProperty.Create(
		   propertyName: "DateInitial",
		   returnType: typeof(DateTime),
		   declaringType: typeof(CalendarControl),
		   defaultValue: DateTime.Now,
		   defaultBindingMode: BindingMode.TwoWay,
		   validateValue: null,
		   propertyChanged: (bindable, oldValue, newValue) =>
				{
				},
		   propertyChanging: null,
		   coerceValue: null,
		   defaultValueCreator: null);

		public DateTime DateInitial
		{
			get { return (DateTime)GetValue(DateInitialProperty); }
			set
			{
				SetValue(DateInitialProperty, value);
				
				// SetDate receives a copy of the badge's DateTime, because DateTime is a value
				// type. This lets the loop in SetDate overwrite that item's DateBadge without
				// changing the date being drawn.
				if (_badgeSelected == null)
				    SetDate(value);
				    else
				        SetDate(_badgeSelected.DateBadge);
				
				// MonthChangedCommand gets the stored value, while DateSelectedCommand gets the
				// badge date when a badge is selected, so the two can differ.
				if (_calendarThereIsData.MonthChangedCommand != null)
					_calendarThereIsData.MonthChangedCommand.Execute(DateInitial);
				
				if (_calendarThereIsData.DateSelectedCommand != null)
				{
				    if (_badgeSelected == null)
					    _calendarThereIsData.DateSelectedCommand.Execute(value);
					    else
    					    _calendarThereIsData.DateSelectedCommand.Execute(_badgeSelected.DateBadge);
				}
			}
		}
		#endregion

		#region Méthodes
		/// <summary>
		/// Rewrites DateBadge, Text, StateDay and HasData for the first CountJours items, then
		/// selects one. StateDay is 2 for a day in the selected month, 3 for a day in another month
		/// and 4 for the selection. In neither month nor week mode, only the title changes.
		/// </summary>
		private void SetDate(DateTime dateSelected)
		{
			titleCalendar.TextField = dateSelected.ToString("yyyy-MM-dd");
			
			if (_calendarThereIsData.IsForMonth)
			{
			    // Month mode puts the 1st in slot col, so slot i holds the 1st plus (i - col)
			    // days. Example: if the 1st falls in column 3, slot 0 is three days before it and
			    // slot 17 is the 15th.
			    DateTime dateReference = new DateTime(dateSelected.Year, dateSelected.Month, 1, 0, 0, 0);
			    int col = _calendarThereIsData.GetColumn(dateReference);
			    
                for (int i = 0; i < _calendarThereIsData.CountJours; i++)
                {
                    CalendarThereIsData calendarThereIsData = _calendarThereIsData.ThereIsData[i];
                    
                    // Date du badge
                    calendarThereIsData.DateBadge = dateReference.AddDays(i - col);
                    
                    // Texte badge
                    calendarThereIsData.Text = calendarThereIsData.DateBadge.Day.ToString();
                    
                    // Mois
                    if (calendarThereIsData.DateBadge.Month == dateSelected.Month)
                        calendarThereIsData.StateDay = 2;
                        else
                            calendarThereIsData.StateDay = 3;
                    
                    // HasData is cleared for every item, and nothing in this method sets it back
                    // to true.
                    calendarThereIsData.HasData = false;
                }
                
                // Index Day + col - 1 is the slot of the selected day. With col 3, the 15th is at
                // index 17.
                _badgeSelected = _calendarThereIsData.ThereIsData[dateSelected.Day + col - 1];
		        _badgeSelected.StateDay = 4;
			}
			else if (_calendarThereIsData.IsForWeek)
			{
			    // In week mode, slot i is dateReference plus (i - col) days, which puts the
			    // selected date in slot dayIndex. Example: col 2 and dayIndex 9 put dateReference
			    // seven days before the selection and slot 0 nine days before it, and slot 9 holds
			    // the selection.
			    int col = _calendarThereIsData.GetColumn(dateSelected);
			    int dayIndex = _calendarThereIsData.GetDayIndex(dateSelected);
			    // Builds the displayed week's reference date from the selected day moved back by
			    // (dayIndex - col). The whole shifted date is kept, with its time of day cleared.
			    DateTime dateReference = dateSelected.AddDays(-1 * (dayIndex - col)).Date;
			    
                for (int i = 0; i < _calendarThereIsData.CountJours; i++)
                {
                    CalendarThereIsData calendarThereIsData = _calendarThereIsData.ThereIsData[i];
                    
                    // Date du badge
                    calendarThereIsData.DateBadge = dateReference.AddDays(i - col);
                    
                    // Texte badge
                    calendarThereIsData.Text = calendarThereIsData.DateBadge.Day.ToString();
                    
                    // Mois
                    if (calendarThereIsData.DateBadge.Month == dateSelected.Month)
                        calendarThereIsData.StateDay = 2;
                        else
                            calendarThereIsData.StateDay = 3;
                    
                    calendarThereIsData.HasData = false;
                }
                
                _badgeSelected = _calendarThereIsData.ThereIsData[dayIndex];
		        _badgeSelected.StateDay = 4;
			}
		}

		private void EventDate_Tapped(object sender, EventArgs e)
		{
            // The sender must be a CalendarDay bound to a CalendarThereIsData.
            // titleCalendar_AssignDateEvent also calls this method directly with such a cell and
            // null arguments.
            CalendarThereIsData calendarDayEvent = (sender as CalendarDay).BindingContext as CalendarThereIsData;
		    
            // Même date => ok
            if (_badgeSelected != null && calendarDayEvent.DateBadge == _badgeSelected.DateBadge) return;
            
            // celle d'avant
            if (_badgeSelected != null)
            {
                // The previous badge gets its state back. Inside the displayed month it becomes 1
                // if it has data and 2 otherwise; outside that month it becomes 3, with HasData
                // cleared.
                if (_badgeSelected.DateBadge.Month == DateInitial.Month)
                {
                    if (_badgeSelected.HasData == true)
        		        _badgeSelected.StateDay = 1;
        		        else
            		        _badgeSelected.StateDay = 2;
                }
                else
                {
    		        _badgeSelected.StateDay = 3;
    		        _badgeSelected.HasData = false;
                }
            }
    		        
		    // Nouveau badge du bouton
		    _badgeSelected = calendarDayEvent;
		    _badgeSelected.StateDay = 4;
		    
			// In month mode, only a badge that is not in the month before or after DateInitial's
			// month fires DateSelectedCommand. A tap on a neighbouring month reassigns DateInitial
			// to redraw. Example: with DateInitial in March, 27 February gives AddMonths(1).Month
			// == 3, so the grid moves to February.
			if (_calendarThereIsData.IsForMonth)
			{
			    // Même mois
			    if (_badgeSelected.DateBadge.AddMonths(-1).Month != DateInitial.Month
			        && _badgeSelected.DateBadge.AddMonths(1).Month != DateInitial.Month)
                {
                    // Event date
                    if (_calendarThereIsData.DateSelectedCommand != null)
                        _calendarThereIsData.DateSelectedCommand.Execute(_badgeSelected.DateBadge);
                }
                else
                {
                    // Nouvelle date
                    DateInitial = _badgeSelected.DateBadge;
                }
			    
			}
			else if (_calendarThereIsData.IsForWeek)
			{
                // Changement de mois
			    if (_badgeSelected.DateBadge.Month != DateInitial.Month)
			    {
                    // Nouvelle date
                    DateInitial = _badgeSelected.DateBadge;
			    }
			    else
			    {
			        // Date de la semaine affichée
			        int col = _calendarThereIsData.GetColumn(DateInitial);
			        // In week mode within the same month, the command fires when the badge lies
			        // between the item at DateInitial's column and the item at LastDay. Otherwise
			        // DateInitial is reassigned, which redraws the grid.
			        if (_badgeSelected.DateBadge >= _calendarThereIsData.ThereIsData[col].DateBadge
			           && _badgeSelected.DateBadge <= _calendarThereIsData.ThereIsData[_calendarThereIsData.LastDay].DateBadge)
                    {
                        // Event date
                        if (_calendarThereIsData.DateSelectedCommand != null)
                            _calendarThereIsData.DateSelectedCommand.Execute(_badgeSelected.DateBadge);
                    }
                    else
                    {
                        // Nouvelle date
                        DateInitial = _badgeSelected.DateBadge;
                    }
			    }
			}
		}

		/// <summary>
		/// The badge moves before DateInitial, because the setter redraws around the badge date.
		/// Month mode shifts both by one month, and AddMonths clamps the day, so 31 March becomes
		/// 28 or 29 February.
		/// </summary>
		private void TapGestureRecognizerLeft_Tapped(object sender, EventArgs e)
		{
			if (_calendarThereIsData.IsForMonth)
			{
				if (_badgeSelected != null)
				    _badgeSelected.DateBadge = _badgeSelected.DateBadge.AddMonths(-1);
				    
				DateInitial = DateInitial.AddMonths(-1);
			}
			else if (_calendarThereIsData.IsForWeek)
			{
			    // Changement de mois
			    if (DateInitial.Month != DateInitial.AddDays(-7).Month)
			    {
			        // Date finale du mois
			        DateTime dateFinal = DateInitial.AddDays(-7);
			        // When the step crosses into the previous month, week mode lands on that
			        // month's last day rather than a full week back. Example: 5 March minus seven
			        // days is 26 February, which becomes 28 or 29 February.
			        dateFinal = new DateTime(dateFinal.Year, dateFinal.Month, DateTime.DaysInMonth(dateFinal.Year, dateFinal.Month));
			        
					if (_badgeSelected != null)
					    _badgeSelected.DateBadge = dateFinal;
					
			        // Change date
			        DateInitial = dateFinal;
			    }
			    else
			    {
    				// Otherwise the badge and DateInitial move back seven days together.
    				if (_badgeSelected != null)
    				    _badgeSelected.DateBadge = _badgeSelected.DateBadge.AddDays(-7);
					
			        // Change date
    				DateInitial = DateInitial.AddDays(-7);
			    }
			}
		}

		/// <summary>
		/// Mirrors the left arrow: one month forward in month mode, seven days forward in week
		/// mode.
		/// </summary>
		private void TapGestureRecognizerRight_Tapped(object sender, EventArgs e)
		{
            if (_calendarThereIsData.IsForMonth)
			{
    			if (_badgeSelected != null)
			        _badgeSelected.DateBadge = _badgeSelected.DateBadge.AddMonths(1);
			        
                DateInitial = DateInitial.AddMonths(1);
			}
			else if (_calendarThereIsData.IsForWeek)
			{
			    // Changement de mois
			    if (DateInitial.Month != DateInitial.AddDays(7).Month)
			    {
			        // Premier jour du mois
			        DateTime dateFinal = DateInitial.AddDays(7);
			        // When the step crosses into the next month, it lands on that month's 1st.
			        // Example: 28 March plus seven days is 4 April, which becomes 1 April.
			        dateFinal = new DateTime(dateFinal.Year, dateFinal.Month, 1);
			        
        			if (_badgeSelected != null)
			            _badgeSelected.DateBadge = dateFinal;
			        
			        // Change date
			        DateInitial = dateFinal;
			    }
			    else
			    {
        		    // Change date
        		    
        			if (_badgeSelected != null)
        			    _badgeSelected.DateBadge = _badgeSelected.DateBadge.AddDays(7);
         		    
        			DateInitial = DateInitial.AddDays(7);
			    }
			}
		}

		/// <summary>
		/// Toggles between the grid with its arrows and a single label showing the selected badge
		/// date, which must exist when collapsing. The icon glyph is swapped to match.
		/// </summary>
		private void TapGestureRecognizerExpand_Tapped(object sender, EventArgs e)
		{
			if (gridCalendar.IsVisible)
			{
				gridCalendar.IsVisible = false;
				dateSelected.IsVisible = true;

				expandCalendar.Text = "\uF140";
                // Culture "en" shows the month first, and any other value shows the day first.
                if (AppResources.CultureTxt == "en")
				    dateSelected.Text = String.Format("{0:MM/dd/yyyy}", _badgeSelected.DateBadge);
                else
				    dateSelected.Text = String.Format("{0:dd/MM/yyyy}", _badgeSelected.DateBadge);

				arrowLeft.IsVisible = false;
				arrowRight.IsVisible = false;
			}
			else
			{
				gridCalendar.IsVisible = true;
				dateSelected.IsVisible = false;

				expandCalendar.Text = "\uF143";
				arrowLeft.IsVisible = true;
				arrowRight.IsVisible = true;
			}
		}

		private void titleCalendar_AssignDateEvent(object sender, EventArgs e)
		{
            DateTime dateCalendar = titleCalendar.GetDate();
		    // Même date => ok
            if (_badgeSelected.DateBadge == dateCalendar) return;
            
			// A date outside the badge's month or year sets the badge to that date and reassigns
			// DateInitial, which redraws the grid around it.
			if (_calendarThereIsData.IsForMonth)
			{
			    // Nouvelle date affichée est dans le mois ?
                if (_badgeSelected.DateBadge.Month == dateCalendar.Month)
                {
                    // Dans l'année ?
                    if (_badgeSelected.DateBadge.Year == dateCalendar.Year)
                    {
                        // Within the same month and year, the slot is found as in SetDate, plus 7
                        // for the children ahead of the cells. Selection then goes through
                        // EventDate_Tapped as if that cell were tapped. Example: the 15th with col
                        // 3 is child 24.
                        int col = _calendarThereIsData.GetColumn(new DateTime(dateCalendar.Year, dateCalendar.Month, 1, 0, 0, 0));
                        CalendarDay calendarDay = gridCalendar.Children[dateCalendar.Day + col - 1 + 7] as CalendarDay;
                        EventDate_Tapped(calendarDay, null);
                        return;
                    }
                }
                
                // Nouveau badge du bouton
                if (_badgeSelected != null)
                    _badgeSelected.DateBadge = dateCalendar;
        		        
                // Nouvelle date
                DateInitial = dateCalendar;
			}
			else if (_calendarThereIsData.IsForWeek)
			{
			    // Nouvelle date affichée est dans le mois ?
                if (_badgeSelected.DateBadge.Month == dateCalendar.Month)
                {
                    // Dans l'année ?
                    if (_badgeSelected.DateBadge.Year == dateCalendar.Year)
                    {
                        int col = _calendarThereIsData.GetColumn(new DateTime(dateCalendar.Year, dateCalendar.Month, 1, 0, 0, 0));
                        // Week mode uses the same index but checks it against the child count
                        // first. An index past the last cell falls through to the redraw below.
                        if (dateCalendar.Day + col - 1 + 7 < gridCalendar.Children.Count)
                        {
                            CalendarDay calendarDay = gridCalendar.Children[dateCalendar.Day + col - 1 + 7] as CalendarDay;
                            EventDate_Tapped(calendarDay, null);
                            return;
                        }
                    }
                }
                
                // Nouveau badge du bouton
                if (_badgeSelected != null)
                    _badgeSelected.DateBadge = dateCalendar;
        		        
                // Nouvelle date
                DateInitial = dateCalendar;
			}
		}
		#endregion
	}
}
