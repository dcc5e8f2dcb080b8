/*
 * Shows a range-selection calendar seeded with a start and end date and capped at today. Pressing
 * the OK toolbar item raises AcceptClicked with the chosen range and then pops the page. If the
 * start falls after the end, the dates the page opened with are sent instead. If no range is
 * selected, an error message is shown, and exceptions are logged through the platform service.
 */
using System;
using Xamarin.Forms;
using Syncfusion.SfCalendar.XForms;
using SMFramework.Views;
using BelroFen.ViewModels;
using BelroFen.Resources;
using BelroFen.Helpers;
using BelroFen.Platform;


namespace BelroFen.Views
{
    public class CalendarView : BaseContentPage
    {
        SfCalendar calendar;

        DateTime? _startDate;
        DateTime? _endDate;
        bool IsStart;
        public event EventHandler AcceptClicked;
        /// <summary>
        /// The dates are stored before GetLayout runs, because GetLayout reads both values to seed
        /// the selection. The calendar field stays null until GetLayout assigns it, so MoveToDate
        /// must be set after Content.
        /// </summary>
        public CalendarView(DateTime startDate, DateTime endDate, DateTime today)
        {
            ToolbarItems.Add(new ToolbarItem(AppResources.OK, "", AcceptButton, ToolbarItemOrder.Default, 0));
            _startDate = startDate;
            _endDate = endDate;
            Content = GetLayout(today);
            BindingContext = new CalendarVM();
            calendar.MoveToDate = endDate;
        }

        void AcceptButton(object sender, EventArgs e)
        {
            AcceptButton();
        }

        async void AcceptButton()
        {
            DateFilterEventArgs data = new DateFilterEventArgs();
            try
            {
                SelectionRange range = calendar.SelectedRange as SelectionRange;
                if (range != null)
                {
                    DateTime sDate = range.StartDate;
                    DateTime eDate = range.EndDate;

                    // Only the date parts are compared. For example, a start of 10 March and an
                    // end of 5 March sends back the original dates.
                    if(sDate.Date > eDate.Date)
                    {
                        data.startDate = _startDate.Value;
                        data.endDate = _endDate.Value;
                    }
                    else
                    {
                        data.startDate = sDate.Date;
                        data.endDate = eDate.Date;
                    }

                  
                    // Subscribers get the range before the page leaves the navigation stack, with
                    // null as the sender.
                    AcceptClicked(null, data);
                   

                    await Navigation.PopAsync();
                }
                else
                {
                    MessageHelper.ShowErrorMessage(AppResources.SelectInitAndEndDates, 2000);
                }
            }
            catch (Exception ex)
            {
                var platfom = DependencyService.Get<IPlatformFeatures>();
                platfom.WriteLogException(ex, CustomLogPriority.Error);
            }
            
      
        }
        private View GetLayout(DateTime today)
        {
            calendar = new SfCalendar()
            {
                Locale = DependencyService.Get<ILocalize>().GetCurrentCultureInfo(),
                SelectionMode = Syncfusion.SfCalendar.XForms.SelectionMode.RangeSelection,
                FirstDayofWeek = (int)DayOfWeek.Monday,

            };

            // Using the date part of today means later days cannot be selected.
            calendar.MaxDate = today.Date;
            calendar.SelectedRange = new SelectionRange(_startDate.Value.Date, _endDate.Value.Date);

            return calendar;
        }



    }







}
