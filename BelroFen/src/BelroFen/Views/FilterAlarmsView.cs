/*
 * Shows an alarm filter editing page that works on a private copy of the incoming AlarmFilter and
 * hands that copy back through AcceptClicked only when OK is pressed with a valid date range. The
 * constructor builds the layout at once with the filter area disabled behind a spinner, then
 * queues GetCombosValues, which fetches the server periods, fills the four pickers and re-enables
 * the area. Picker positions map to filter values through the name dictionaries and the index
 * helper pairs. Duration is kept in the view model as slider positions and converted to and from
 * filter values in OnBindingContextChanged and AcceptButton. Selected tags live in the view
 * model's Signals collection, which the tag list binds to.
 */
using SellaNor.WebAPI.Basic.Enums;
using Severity = SellaNor.WebAPI.Basic.Enums.Severity;
using BelroFen.Controls;
using BelroFen.Helpers;
using BelroFen.Managers;
using BelroFen.Models;
using BelroFen.Platform;
using BelroFen.Resources;
using BelroFen.Services.Settings;
using BelroFen.ViewModels;
using Syncfusion.SfRangeSlider.XForms;
using SMFramework.Styles;
using SMFramework.Views;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BelroFen.Views
{
    public class FilterAlarmsView : BaseContentPage
    {
        /// <summary>
        /// Working copy of the caller's filter; every change from this page is written here and
        /// only passed out through AcceptClicked.
        /// </summary>
        AlarmFilter _filter;

        IAppSettings iAppSettings = new AppSettings();

        /// <summary>
        /// Keys are the display texts shown in pickerRange and values the server periods; the last
        /// key is the custom-range entry, whose value is null, so its position marks the custom
        /// option.
        /// </summary>
        Dictionary<string, MarkItem> namePeriod = new Dictionary<string, MarkItem>(); //Map of Id of periods to Name of periods from the server
        /// <summary>
        /// Display text to severity for pickerSeverity; the trailing no-filter entry maps to null.
        /// </summary>
        Dictionary<string, Severity?> nameSeverity = new Dictionary<string, Severity?>();
        /// <summary>
        /// Display text to tri-state value for pickerActives: true, false, then null for either.
        /// </summary>
        Dictionary<string, bool?> nameActives = new Dictionary<string, bool?>();
        Dictionary<string, bool?> nameAcknowledged = new Dictionary<string, bool?>();

        /// <summary>
        /// Start and end days of the range; only their date parts are used when building the
        /// filter, with times taken from initHour and endHour.
        /// </summary>
        DateTime initDate;
        DateTime endDate;
        DateTime _initialStartDate;
        DateTime? _initialEndDate;
        Label initDateFormatted;
        Label endDateFormatted;

        MyTimePicker initHour;
        MyTimePicker endHour;
        Picker pickerRange, pickerSeverity, pickerActives, pickerAcknowledged;
        Image iconRange;

        /// <summary>
        /// Index of the period to select once the periods are loaded; -1 from the filter is turned
        /// into the custom entry's index in GetCombosValues.
        /// </summary>
        private int _selectedIndexRange; //Check the selected index to know if is the case for show customDateRange

        ActivityIndicator activityIndicator;

        StackLayout wrapperCommonPart;
        /// <summary>
        /// Tag rows the user has tapped in the tag list; ImgDelete_Tapped removes these from the
        /// view model and then empties this list.
        /// </summary>
        List<SignalWithRealTime> SignalsSelected = new List<SignalWithRealTime>();

        /// <summary>
        /// Reference "now" for the page: end of preset ranges, default end when playing, and the
        /// bound handed to CalendarView.
        /// </summary>
        public DateTime _today;

        public delegate void AlarmFilterDegate(AlarmFilter filter);
        public event AlarmFilterDegate AcceptClicked;

        /// <summary>
        /// When the incoming filter has no end date, true makes the end default to today and false
        /// to the filter's LastEndDateFilter.
        /// </summary>
        bool _isOnPlay;

        SfRangeSlider rangeSliderDuration;
        Entry entryFrom, entryTo;
        /// <summary>
        /// enableFilters false leaves the filter area disabled after loading, greys the pickers,
        /// entries and slider, and omits the tag section.
        /// </summary>
        public FilterAlarmsView(AlarmFilter filter, DateTime today, bool enableFilters, bool isOnPlay)
        {
            //prepare copy of filter in case of user not accepting changes
            _filter = new AlarmFilter
            {
                Id = filter.Id,
                StartDate = filter.StartDate,
                EndDate = filter.EndDate,
                SelectedIndexRange = filter.SelectedIndexRange,
                Severity = filter.Severity,
                Actives = filter.Actives,
                Acknowledged = filter.Acknowledged,
                DurationFrom = filter.DurationFrom,
                DurationTo = filter.DurationTo,
                RealTime = filter.RealTime,
                Tags = filter.Tags,
                TagsDescription = filter.TagsDescription,
                LastEndDateFilter = filter.LastEndDateFilter,
            };

            _isOnPlay = isOnPlay;
            Title = AppResources.AlarmFilter;
            // Setting the context here fires OnBindingContextChanged, which reads _filter, so
            // _filter has to be assigned before this line.
            BindingContext = new FilterAlarmsVM();

            ToolbarItems.Add(
                new ToolbarItem(AppResources.OK, "", AcceptButton, ToolbarItemOrder.Default, 0)
            );

            // These fields must be set before GetLayout, which reads _initialStartDate and endDate
            // for the starting hour picker times.
            _initialStartDate = filter.StartDate;
            _initialEndDate = filter.EndDate;
            initDate = filter.StartDate;
            _selectedIndexRange = filter.SelectedIndexRange;
            // End date resolution: a stored end date wins; otherwise today when playing, else the
            // last end date that was applied. Example: EndDate null, isOnPlay false, so the end
            // shown is LastEndDateFilter.
            if (filter.EndDate.HasValue)
            {
                endDate = filter.EndDate.Value;
            }
            else
            {
                if (_isOnPlay)
                {
                    endDate = today;
                }
                else
                {
                    endDate = filter.LastEndDateFilter;
                }
            }
            _today = today;

            // Builds the page with the filter area disabled; the pickers stay empty until
            // GetCombosValues runs.
            Content = GetLayout(enableFilters);
            ChangeDatesLabel();

            // Loading is queued rather than awaited because a constructor cannot await; the page
            // shows with the spinner until the pickers are filled.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await GetCombosValues(enableFilters);
            });
        }

        /// <summary>
        /// Seeds the view model from _filter: duration values become slider positions, and tag ids
        /// paired with their descriptions become Signals rows.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            if (BindingContext is FilterAlarmsVM vm)
            {
                vm.RangeStart = FilterAlarmsVM.GetExponentialValueInverse(_filter.DurationFrom, 0, Convert.ToInt32(AlarmManager.DurationMaximum));
                // DurationTo of -1 means no upper bound and is shown as the slider's extra top
                // position, DurationMaximum + 1; AcceptButton turns that position back into -1.
                vm.RangeEnd = _filter.DurationTo == -1 ? AlarmManager.DurationMaximum + 1 : FilterAlarmsVM.GetExponentialValueInverse(_filter.DurationTo, 0, AlarmManager.DurationMaximum);
                //list signals selected
                if (_filter.Tags != null && _filter.Tags.Count > 0 && _filter.TagsDescription != null && _filter.TagsDescription.Count > 0)
                {
                    CustomObservableCollection<SignalWithRealTime> listAux = new CustomObservableCollection<SignalWithRealTime>();
                    for (int i = 0; i < _filter.Tags.Count; i++)
                    {
                        SignalWithRealTime s = new SignalWithRealTime();
                        s.signal = new Signal { PID = _filter.Tags[i], Descripcion = _filter.TagsDescription[i] };
                        // Rows built here only carry the id and description; the real-time value
                        // is an empty placeholder.
                        s.realTimeValue = new RealTimeValue();
                        listAux.Add(s);
                    }
                    vm.Signals = listAux;
                }
            }

            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Fills the name dictionaries off the UI work, then populates the pickers on the main
        /// thread and re-enables the filter area. Any exception outside the per-item catches is
        /// logged, an error is shown and the page is popped.
        /// </summary>
        async Task GetCombosValues(bool enableFilters)
        {
            try { 
                var periodos = await new GraphManager().GetPeriods();

                if (periodos != null && periodos.Count > 0)
                {
                    foreach (MarkItem periodo in periodos)
                    {
                        // Display name lookup: spaces are removed to form a resource key, and the
                        // localized string is used if found; a missing or failing lookup falls
                        // back to the server text. Example: "Last Week" is looked up as
                        // "LastWeek".
                        string name = periodo.Text.Replace(" ", "");
                        try
                        {
                            name = AppResources.ResourceManager.GetString(name, AppResources.Culture);
                            if (String.IsNullOrEmpty(name))
                            {
                                name = periodo.Text;
                            }
                        }
                        catch (Exception)
                        {
                            name = periodo.Text;
                        }

                        // Two periods that resolve to the same display name make Add throw, which
                        // lands in the outer catch and closes the page.
                        namePeriod.Add(name, periodo);
                    }
                }

                // Count is taken before the custom entry is added, so it equals that entry's
                // index. Example: 3 periods give index 3, the custom option.
                if (_selectedIndexRange == -1)
                {
                    _selectedIndexRange = namePeriod.Count;
                }

                namePeriod.Add(AppResources.MarkPersonalized, null);


                // Severity names come straight from the enum and are not localized; the no-filter
                // entry is added after them so its index equals the number of enum values.
                Array severityValues = Enum.GetValues(typeof(Severity));
                foreach (Severity severity in severityValues)
                {
                    nameSeverity.Add(Enum.GetName(typeof(Severity), severity), severity);
                }
                nameSeverity.Add(AppResources.WithoutFilter, null);


                // Insertion order here, Enabled, Disabled, Indiferent, is what
                // GetActivesAndAckIndex and GetActivesAndAckByIndex count as 0, 1 and 2.
                nameActives.Add(AppResources.Enabled, true);
                nameActives.Add(AppResources.Disabled, false);
                nameActives.Add(AppResources.Indiferent, null);

                nameAcknowledged.Add(AppResources.Enabled, true);
                nameAcknowledged.Add(AppResources.Disabled, false);
                nameAcknowledged.Add(AppResources.Indiferent, null);

                // Picker items and selections are UI changes, so they run on the main thread after
                // the dictionaries are complete.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // PickerRange
                    foreach (string markName in namePeriod.Keys)
                    {
                        try
                        {
                            pickerRange.Items.Add(markName);
                        }
                        catch (Exception)
                        {
                            MessageHelper.ShowErrorMessage(AppResources.CommunicationError, 2000);
                            CancelButton();
                        }
                    }
                    // The selection is set before the handler below is attached, so restoring the
                    // saved index does not recompute the dates from the period.
                    pickerRange.SelectedIndex = _selectedIndexRange;

                    pickerRange.SelectedIndexChanged += PickerRange_SelectedIndexChanged;
                    // The time pickers start enabled only if the restored selection is the custom
                    // range.
                    if (pickerRange.Items[pickerRange.SelectedIndex] == AppResources.MarkPersonalized)
                    {
                        EnableDisableDatePickers(true);        
                    }
                    else
                    {
                        EnableDisableDatePickers(false);
                    }
                    // PickerSeverity
                    foreach (string severityKey in nameSeverity.Keys)
                    {
                        try
                        {
                            pickerSeverity.Items.Add(severityKey);
                        }
                        catch (Exception)
                        {
                            MessageHelper.ShowErrorMessage(AppResources.CommunicationError, 2000);
                            CancelButton();
                        }
                    }
                    // Null severity selects the no-filter entry at the end; otherwise the enum's
                    // integer value is used as the picker position.
                    pickerSeverity.SelectedIndex = GetIndexOfSeverity(_filter.Severity, severityValues.Length);

                    // PickerActives
                    foreach (string activesKey in nameActives.Keys)
                    {
                        try
                        {
                            pickerActives.Items.Add(activesKey);
                        }
                        catch (Exception)
                        {
                            MessageHelper.ShowErrorMessage(AppResources.CommunicationError, 2000);
                            CancelButton();
                        }
                    }
                    pickerActives.SelectedIndex = GetActivesAndAckIndex(_filter.Actives);

                    // PickerAcknowledged
                    foreach (string ackKey in nameAcknowledged.Keys)
                    {
                        try
                        {
                            pickerAcknowledged.Items.Add(ackKey);
                        }
                        catch (Exception)
                        {
                            MessageHelper.ShowErrorMessage(AppResources.CommunicationError, 2000);
                            CancelButton();
                        }
                    }
                    pickerAcknowledged.SelectedIndex = GetActivesAndAckIndex(_filter.Acknowledged);

                    // Stops the spinner; the filter area becomes usable only if enableFilters is
                    // true.
                    IsChargingScreen(false, enableFilters);
                });
            }catch(Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                MessageHelper.ShowErrorMessage(AppResources.CommunicationError, 2000);
                CancelButton();
            }
        }

        #region utilsFunctionsToGetValues
        /// <summary>
        /// Picker position for a severity: the enum value cast to int, or numberOfSeverities for
        /// null, which is the no-filter entry's position.
        /// </summary>
        private int GetIndexOfSeverity(Severity? severity, int numberOfSeverities)
        {
            if (severity.HasValue)
            {
                return (int)severity.Value;
            }
            else
            {
                return numberOfSeverities;
            }
        }
        /// <summary>
        /// Inverse of GetIndexOfSeverity: positions at or past the enum count mean no severity
        /// filter, others are cast back to the enum.
        /// </summary>
        private Severity? GetSeverityByIndex(int selectedIndex, int numberOfSeverities)
        {
            if (selectedIndex >= numberOfSeverities)
            {
                return null;
            }
            else
            {
                return (Severity)selectedIndex;
            }
        }
        /// <summary>
        /// Picker position for a tri-state filter: true gives 0, false 1, null 2.
        /// </summary>
        private int GetActivesAndAckIndex(bool? activesOrAck)
        {
            if (activesOrAck.HasValue)
            {
                if (activesOrAck.Value)
                {
                    return 0;
                }
                return 1;
            }
            else
            {
                return 2;
            }
        }
        /// <summary>
        /// Inverse of GetActivesAndAckIndex; any index outside 0 to 2, such as -1 for no selection,
        /// yields null.
        /// </summary>
        private bool? GetActivesAndAckByIndex(int selectedIndex)
        {
            bool? activesOrAck = null;
            switch (selectedIndex)
            {
                case 0:
                    activesOrAck = true;
                    break;
                case 1:
                    activesOrAck = false;
                    break;
                case 2:
                    activesOrAck = null;
                    break;
            }

            return activesOrAck;
        }
        #endregion

        /// <summary>
        /// Spinner follows isCharging; the filter area is enabled only when filters are allowed and
        /// nothing is loading, and stays disabled otherwise.
        /// </summary>
        void IsChargingScreen(bool isCharging, bool enableFilters)
        {
            if (activityIndicator != null)
            {
                activityIndicator.IsRunning = isCharging;
                activityIndicator.IsVisible = isCharging;
            }

            if (wrapperCommonPart != null)
            {
                if (enableFilters)
                {
                    wrapperCommonPart.IsEnabled = !isCharging;

                }
                else
                {
                    wrapperCommonPart.IsEnabled = false;//First disable Wrapper
                }
            }
        }
        void AcceptButton(object sender, EventArgs e)
        {
            AcceptButton();
        }
        /// <summary>
        /// Ignored while loading. Otherwise it checks the dates, writes every control's value into
        /// _filter, raises AcceptClicked with it and pops the page. An invalid range shows an error
        /// and leaves both the filter and the page as they were.
        /// </summary>
        async void AcceptButton()
        {
            if (!activityIndicator.IsRunning)
            {
                // Passes the current entry text to the view model as though focus had left, so
                // typed durations reach it before RangeStart and RangeEnd are read below.
                EntryFrom_Unfocused(null, null);
                EntryTo_Unfocused(null, null);

                // Invalid when the start day is after the end day, or on the same day the start
                // time is later. Example: both on the same day, 14:00 to 09:00, is rejected.
                bool incorrectDates = (initDate.Date > endDate.Date || (initDate.Date == endDate.Date && initHour.Time > endHour.Time));
                //Dates from, to are not correct - do not change the previous filter
                if (incorrectDates)
                {
                    MessageHelper.ShowErrorMessage(AppResources.GreaterDateError, 1500);
                    return;
                }

                // Combines the chosen day with the hour picker's time, dropping whatever time
                // initDate carried.
                _filter.StartDate = new DateTime(initDate.Date.Year, initDate.Date.Month, initDate.Date.Day, initHour.Time.Hours, initHour.Time.Minutes, initHour.Time.Seconds);
                DateTime endDateAux = new DateTime(endDate.Date.Year, endDate.Date.Month, endDate.Date.Day, endHour.Time.Hours, endHour.Time.Minutes, endHour.Time.Seconds);

                // Only the custom range, the last picker entry, keeps an explicit end date; preset
                // periods store null so the end is resolved again from today or LastEndDateFilter
                // next time.
                if (pickerRange.SelectedIndex == (namePeriod.Count - 1))
                {
                    _filter.EndDate = endDateAux;
                }
                else
                {//CLEAR END DATE
                    _filter.EndDate = null;
                }

                // The computed end is stored in every case; the constructor uses it as the default
                // end when EndDate is null and not playing.
                _filter.LastEndDateFilter = endDateAux;

                _filter.SelectedIndexRange = pickerRange.SelectedIndex;
                _filter.Severity = GetSeverityByIndex(pickerSeverity.SelectedIndex, Enum.GetValues(typeof(Severity)).Length);
                _filter.Actives = GetActivesAndAckByIndex(pickerActives.SelectedIndex);
                _filter.Acknowledged = GetActivesAndAckByIndex(pickerAcknowledged.SelectedIndex);

                FilterAlarmsVM vm = BindingContext as FilterAlarmsVM;
                if (vm != null)
                {
                    // Slider positions are converted to durations on the view model's exponential
                    // scale between 0 and DurationMaximum.
                    _filter.DurationFrom = Convert.ToInt32(FilterAlarmsVM.GetExponentialValue(vm.RangeStart, 0, AlarmManager.DurationMaximum));
                    // A position above DurationMaximum is the slider's extra top step and is saved
                    // as -1, meaning no upper limit.
                    if (vm.RangeEnd > AlarmManager.DurationMaximum)
                    {
                        _filter.DurationTo = -1;
                    }
                    else
                    {
                        _filter.DurationTo = Convert.ToInt32(FilterAlarmsVM.GetExponentialValue(vm.RangeEnd, 0, AlarmManager.DurationMaximum));
                    }

                    //get selected signals
                    if (vm.Signals != null && vm.Signals.Count > 0)
                    {
                        _filter.Tags = new List<string>();
                        _filter.TagsDescription = new List<string>();
                        for (int i = 0; i < vm.Signals.Count; i++)
                        {
                            _filter.Tags.Add(vm.Signals[i].signal.PID);
                            _filter.TagsDescription.Add(vm.Signals[i].signal.Descripcion);
                        }
                    }else
                    {
                        _filter.Tags = null;
                        _filter.TagsDescription = null;
                    }

                }

                // Handlers receive this page's copy, not the object passed to the constructor.
                AcceptClicked(_filter);
                await Navigation.PopAsync();
            }
        }
        async void CancelButton()
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Builds the scrollable page: the shared date section, three pickers and the duration
        /// block in one wrapper, plus the tag section when filters are enabled. The date section's
        /// controls come back from FilterDatesView.ComputeGridDates through the ref parameters and
        /// are used later by the date logic.
        /// </summary>
        View GetLayout(bool enableFilters)
        {
            wrapperCommonPart = FilterDatesView.ComputeGridDates(enableFilters, ref pickerRange, ref initDateFormatted, ref endDateFormatted, ref initHour, ref endHour, true, _initialStartDate.TimeOfDay, endDate.TimeOfDay, ref wrapperCommonPart, AppResources.BasicFilter, ref iconRange);
            // Tapping the range icon opens the calendar for a custom range.
            iconRange.AttachTapHandler(1, CustomDateRange);

            // Tablets get the full labels, other devices the short forms.
            Grid gp1 = CreatePicker(enableFilters, ref pickerSeverity, Device.Idiom == TargetIdiom.Tablet ? AppResources.NotificationSeverity + ":" : AppResources.Sev + ":");
            Grid gp2 = CreatePicker(enableFilters, ref pickerActives, AppResources.Actives + ":");
            Grid gp3 = CreatePicker(enableFilters, ref pickerAcknowledged,Device.Idiom == TargetIdiom.Tablet ? AppResources.Acknowledged + ":" : AppResources.Ack + ":");

            StackLayout gpDuration = GetDurationLayout(enableFilters);

            Gradient_Stack gradient_stack = new Gradient_Stack();
            activityIndicator = new ActivityIndicator();
            activityIndicator.Color = Colors.MainColor;
            // Runs after both the wrapper and the indicator exist, so the filter area starts
            // disabled behind the spinner until loading ends.
            IsChargingScreen(true, true);

            wrapperCommonPart.Children.Add(gp1);
            wrapperCommonPart.Children.Add(gp2);
            wrapperCommonPart.Children.Add(gp3);
            wrapperCommonPart.Children.Add(gpDuration);

            StackLayout mainLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Padding = 0,
                Spacing = 0,
                Children = {
                    gradient_stack, activityIndicator, wrapperCommonPart
                }
            };
            if (enableFilters)
            {
                StackLayout tagLayout = GetTagFilterPart();
                mainLayout.Children.Add(tagLayout);
            }

            return new ScrollView
            {
                IsClippedToBounds = true,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Content = mainLayout
            };
        }
        /// <summary>
        /// Tag section: add and remove buttons above a list bound to the view model's Signals,
        /// where tapping a row toggles it for removal.
        /// </summary>
        StackLayout GetTagFilterPart()
        {
            MR.Gestures.Image imgAdd = new MR.Gestures.Image
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 36,
                Source = "ic_add"
            };
            imgAdd.Tapped += ImgAdd_Tapped;

            MR.Gestures.Image imgDelete = new MR.Gestures.Image
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 36,
                Source = "ic_minus"
            };
            imgDelete.Tapped += ImgDelete_Tapped;

            StackLayout sl12 = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start,
                Children =
                {
                    imgAdd,
                    imgDelete
                }
            };
            DataTemplate listviewTemplate = new DataTemplate(typeof(SignalsCellWithoutRTView));
            SfListView LstTags = new SfListView
            {
                ItemTemplate = listviewTemplate,
                AutoFitMode = Syncfusion.ListView.XForms.AutoFitMode.Height,
                SelectionBackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            LstTags.ItemTapped += LstTags_ItemTapped;
            // The list follows Signals from the page's binding context, so rows added by the view
            // model or removed by ImgDelete_Tapped show up without extra code.
            LstTags.SetBinding(SfListView.ItemsSourceProperty, "Signals");


            Label titletags = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = iAppSettings.StyleIdBold,
				FontAttributes = FontAttributes.Bold,
                Text = AppResources.TagFilter,
                TextColor = Colors.Grey4c
            };

            StackLayout tagSl = new StackLayout
            {
                Children = {
                    titletags,
                    new BoxView
                    {
                        Color = Color.Black,
                        WidthRequest=100,
                        HeightRequest=2
                    }
                }
            };

            StackLayout slMain = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 10, 10, 0),
                Children = {
                    tagSl,
                    sl12,
                    LstTags
                }
            };

            return slMain;
        }

        void LstTags_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            Select((SignalWithRealTime)e.ItemData);
        }

        /// <summary>
        /// Toggles a row in SignalsSelected; adding is refused with a message once MAXIMUM_SIGNALS
        /// rows are marked. SelectSignalColor is called first in every case.
        /// </summary>
        void Select(SignalWithRealTime s)
        {
            SignalsView.SelectSignalColor(s, true);

            if (SignalsSelected.Contains(s))
            {
                SignalsSelected.Remove(s);
            }
            else
            {
                if (SignalsSelected.Count >= SignalsVM.MAXIMUM_SIGNALS)
                {
                    MessageHelper.ShowInformationMessage(string.Format(AppResources.CannotSelectMoreSignals, SignalsVM.MAXIMUM_SIGNALS), 1500);
                }
                else
                {
                    SignalsSelected.Add(s);
                }
            }
        }

        /// <summary>
        /// Opens the view model's signal selection only while Signals holds fewer than
        /// MAXIMUM_SIGNALS rows; otherwise the limit message is shown.
        /// </summary>
        async void ImgAdd_Tapped(object sender, MR.Gestures.TapEventArgs e)
        {
            FilterAlarmsVM vm = BindingContext as FilterAlarmsVM;
            if (vm != null)
            {
                if (vm.Signals.Count >= SignalsVM.MAXIMUM_SIGNALS)
                {
                    MessageHelper.ShowInformationMessage(string.Format(AppResources.CannotSelectMoreSignals, SignalsVM.MAXIMUM_SIGNALS), 1500);
                }
                else
                {
                    await vm.SelectSignals();
                }
            }
        }
        /// <summary>
        /// Removes every marked row from Signals and then clears the marks, so a later tap starts a
        /// fresh selection.
        /// </summary>
        void ImgDelete_Tapped(object sender, MR.Gestures.TapEventArgs e)
        {
            FilterAlarmsVM vm = BindingContext as FilterAlarmsVM;
            if (vm != null)
            {
                for (int i = 0; i < SignalsSelected.Count; i++)
                {
                    vm.Signals.Remove(SignalsSelected[i]);
                }
                SignalsSelected.Clear();
            }
        }

        /// <summary>
        /// Duration block: From entry, range slider and To entry in a grid whose columns match the
        /// other filter rows. Entries display the view model's text one way; typed text goes back
        /// only through the Unfocused handlers, while the slider is bound both ways.
        /// </summary>
        StackLayout GetDurationLayout(bool enableFilters)
        {
            // Entry height per platform also sizes the grid rows: 35 on iOS, otherwise 50, with
            // the slider row 10 taller.
            int heightEntry = Device.RuntimePlatform == Device.iOS ? 35 : 50;

            Label lblDuration = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = iAppSettings.StyleIdLight,
                Text = AppResources.Duration,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                TextColor = Colors.Grey4c
            };

            Label lblFrom = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = iAppSettings.StyleIdLight,
                Text = AppResources.From,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                TextColor = Colors.Grey4c
            };

            entryFrom = new Entry
            {
                StyleId = iAppSettings.StyleIdLight,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                WidthRequest = Device.Idiom == TargetIdiom.Tablet ? 100 : 100,
                HeightRequest = heightEntry
            };
            if (!enableFilters)
            {
                entryFrom.BackgroundColor = Colors.GreyDisabledPickers;
            }
            entryFrom.SetBinding(Entry.TextProperty, "RangeStartText",BindingMode.OneWay);

            entryFrom.Focused += EntryFrom_Focused;
            entryFrom.Unfocused += EntryFrom_Unfocused;

            Label lblTo = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = iAppSettings.StyleIdLight,
                Text = AppResources.To,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                TextColor = Colors.Grey4c
            };

            entryTo = new Entry
            {
                StyleId = iAppSettings.StyleIdLight,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                WidthRequest = Device.Idiom == TargetIdiom.Tablet ? 100 : 100,
                HeightRequest = heightEntry
            };
            if (!enableFilters)
            {
                entryTo.BackgroundColor = Colors.GreyDisabledPickers;
            }
            entryTo.SetBinding(Entry.TextProperty, "RangeEndText", BindingMode.OneWay);


            entryTo.Focused += EntryTo_Focused;
            entryTo.Unfocused += EntryTo_Unfocused;

            // The maximum is one step past DurationMaximum so the top position can stand for no
            // upper limit. Ticks are DurationMaximum / 200 apart, and snapping keeps positions on
            // them.
            SfRangeSlider slider = new SfRangeSlider
            {
                Orientation = Orientation.Horizontal,
                ShowValueLabel = false,
                TickPlacement = TickPlacement.BottomRight,
                ToolTipPlacement = ToolTipPlacement.BottomRight,
                Minimum = 0,
                Maximum = AlarmManager.DurationMaximum + 1,
                TickFrequency = AlarmManager.DurationMaximum / 200,
                SnapsTo = SnapsTo.Ticks,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                HeightRequest = 50
            };
            rangeSliderDuration = slider;
            if (!enableFilters)
            {
                rangeSliderDuration.KnobColor = Colors.GreyDisabledPickers;
                rangeSliderDuration.TrackSelectionColor = Colors.GreyDisabledPickers;
                rangeSliderDuration.TrackColor = Colors.GreyDisabledPickers;
            }

            rangeSliderDuration.SetBinding(SfRangeSlider.RangeStartProperty, "RangeStart", BindingMode.TwoWay);
            rangeSliderDuration.SetBinding(SfRangeSlider.RangeEndProperty, "RangeEnd", BindingMode.TwoWay);
            
            Grid gpDurationIn = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0, 2, 5, 5),
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(heightEntry, GridUnitType.Absolute)},
                    new RowDefinition { Height = new GridLength(heightEntry + 10, GridUnitType.Absolute)},
                    new RowDefinition { Height = new GridLength(heightEntry, GridUnitType.Absolute)}
               },
                ColumnDefinitions = {
                    new ColumnDefinition {Width = new GridLength(FilterDatesView.leftSizeGrid, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(FilterDatesView.rightSizeGrid, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(FilterDatesView.sizeOfImage, GridUnitType.Absolute)}, //SORT ALIGNMENT WITH OTHER FILTERS
                }
            };
            gpDurationIn.Children.Add(lblFrom, 0, 0);
            gpDurationIn.Children.Add(entryFrom, 1, 0);
            gpDurationIn.Children.Add(rangeSliderDuration, 1, 1);
            gpDurationIn.Children.Add(lblTo, 0, 2);
            gpDurationIn.Children.Add(entryTo, 1, 2);



            StackLayout slDuration = new StackLayout
            {
                Padding = new Thickness(0, 5, 0, 0),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Vertical,
                Children = {
                    lblDuration,
                    gpDurationIn
                },
                
            };

            return slDuration;
        }
        /// <summary>
        /// While this flag is set the view model knows the start entry has focus;
        /// EntryFrom_Unfocused clears it after handing over the text.
        /// </summary>
        void EntryFrom_Focused(object sender, FocusEventArgs e)
        {
            FilterAlarmsVM vm = BindingContext as FilterAlarmsVM;
            if (vm != null)
            {
                vm.isOnEntryRangeStart = true;
            }
        }
        /// <summary>
        /// Also called directly from AcceptButton with null arguments, so it reads entryFrom
        /// instead of the sender.
        /// </summary>
        void EntryFrom_Unfocused(object sender, FocusEventArgs e)
        {
            FilterAlarmsVM vm = BindingContext as FilterAlarmsVM;
            if (vm != null)
            {
                vm.RangeStartText = entryFrom.Text;
                vm.isOnEntryRangeStart = false;
            }
        }
        void EntryTo_Focused(object sender, FocusEventArgs e)
        {
            FilterAlarmsVM vm = BindingContext as FilterAlarmsVM;
            if (vm != null)
            {
                vm.isOnEntryRangeEnd = true;
            }
        }
        /// <summary>
        /// Same hand-over as EntryFrom_Unfocused for the upper bound, also called directly from
        /// AcceptButton.
        /// </summary>
        void EntryTo_Unfocused(object sender, FocusEventArgs e)
        {
            FilterAlarmsVM vm = BindingContext as FilterAlarmsVM;
            if (vm != null)
            {
                vm.RangeEndText = entryTo.Text;
                vm.isOnEntryRangeEnd = false;
            }
        }

        /// <summary>
        /// Creates the picker through the ref parameter, so the caller's field holds the new
        /// instance, and returns a one-row grid with the label and picker. The third column stays
        /// empty to line up with the icon column of the date rows.
        /// </summary>
        Grid CreatePicker(bool enableFilters, ref Picker picker, string textLabel)
        {
            picker = new Picker
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
            };
            if (!enableFilters)
            {
                picker.BackgroundColor = Colors.GreyDisabledPickers;
            }
            picker.WidthRequest = Device.Idiom == TargetIdiom.Tablet ? 100 : 100;

            Label label = new Label
            {
                Text = textLabel,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = iAppSettings.StyleIdLight,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                TextColor = Colors.Grey4c
            };

            Grid gpancho = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0, 10, 10, 0),
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions = {
                    new ColumnDefinition {Width = new GridLength(FilterDatesView.leftSizeGrid, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(FilterDatesView.rightSizeGrid, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(FilterDatesView.sizeOfImage, GridUnitType.Absolute)}, //SORT ALIGNMENT WITH OTHER FILTERS
                }
            };
            gpancho.Children.Add(label, 0, 0);
            gpancho.Children.Add(picker, 1, 0);
            return gpancho;
        }


        //Manage event for Show CalendarView
        async void CustomDateRange(object arg1, EventArgs arg2)
        {
            try
            {
                CalendarView cv = new CalendarView(initDate, endDate, _today);
                cv.AcceptClicked += Cv_AcceptClicked;
                await Navigation.PushAsync(cv);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
        }

        //We don't need to pass endDate, we create it but not is showed
        //If endDate is selected from the other range options, when you select custom option, this date is taken by default        
        void PickerRange_SelectedIndexChanged(object sender, EventArgs e)
        {
            string markName = pickerRange.Items[pickerRange.SelectedIndex];
            if (markName == AppResources.MarkPersonalized)
            {
                EnableDisableDatePickers(true);                
            }
            else
            {
                // Lookup works because the picker items were filled from these same keys.
                MarkItem mi = namePeriod[markName];

                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    endDate = _today;
                    endHour.Time = endDate.TimeOfDay;

                    // A 30-day value is treated as one calendar month, so going back from the 31st
                    // lands on the last day of the shorter month, not exactly 30 days earlier.
                    if (mi.DiferenciaTiempo == TimeSpan.FromDays(30).TotalMilliseconds)//one month
                    {
                        initDate = endDate.AddMonths(-1);
                    }
                    else if (mi.DiferenciaTiempo == TimeSpan.FromDays(182).TotalMilliseconds)//six months
                    {
                        initDate = endDate.AddMonths(-6);
                    }
                    else if (mi.DiferenciaTiempo == TimeSpan.FromDays(365).TotalMilliseconds)//one year
                    {
                        initDate = endDate.AddYears(-1);
                    }
                    else
                    {
                        // Other periods subtract their exact length. Example: 3,600,000 ms puts
                        // the start one hour before today, with the start hour picker following.
                        initDate = endDate.AddMilliseconds(-mi.DiferenciaTiempo);
                    }
                    initHour.Time = initDate.TimeOfDay;

                    EnableDisableDatePickers(false);                    
                    ChangeDatesLabel();
                });
            }            
        }
         /// <summary>
         /// Only the days are shown; "/" in the format is the culture's date separator, and times
         /// are shown by the hour pickers.
         /// </summary>
         void ChangeDatesLabel()
         {
            initDateFormatted.Text = initDate.ToString("dd/MM/yyyy");
            endDateFormatted.Text = endDate.ToString("dd/MM/yyyy");
         }

        /// <summary>
        /// Selecting the custom entry first fires PickerRange_SelectedIndexChanged, which only
        /// enables the time pickers, so the calendar dates written afterwards are not overwritten.
        /// If custom was already selected, no change event fires.
        /// </summary>
        void Cv_AcceptClicked(object sender, EventArgs e)
        {
            pickerRange.SelectedIndex = pickerRange.Items.IndexOf(AppResources.MarkPersonalized);
            DateFilterEventArgs r = (DateFilterEventArgs)e;
            this.initDate = r.startDate;
            this.endDate = r.endDate;
            ChangeDatesLabel();
        }

        /// <summary>
        /// Only the hour pickers are toggled; days change through presets or the calendar.
        /// </summary>
        void EnableDisableDatePickers(bool isEnabled)
        {            
            initHour.IsEnabled = isEnabled;
            endHour.IsEnabled = isEnabled;
        }
    }
}
