/*
 * Lays dashboard elements out on a grid at their own 1-based row and column, with spans, and loads
 * them one at a time. setGridSpacings sizes the grid first: enough auto-height rows to reach the
 * lowest edge of any element, and MaxNumberItemsPerRow equal star columns. SetItems then adds each
 * element's view and waits for its finishedLoading flag, for up to 15 s (4 s when IsVersion21 is
 * true), before moving to the next. FinishedLoading is raised from the finally block, so it fires
 * even when ItemsSource is null or an exception has been logged.
 */
using System;
using Xamarin.Forms;
using BelroFen.Platform;
using BelroFen.Managers;
using BelroFen.Models;
using System.Threading.Tasks;

namespace BelroFen.Controls
{
    public class ExtendedGridDashboards : ExtendedGrid
    {
        public event EventHandler FinishedLoading;

        protected async override Task SetItems()
        {
            try
            {
                
                if (this.ItemsSource == null)
                    return;

                this.setGridSpacings();

                this.Children.Clear();

                int itemsCount = this.ItemsSource.Count;

                for (var index = 0; index < itemsCount; index++)
                {
                    var item = this.ItemsSource[index];
                    var elementoDashboard = (ElementoDashboard)item;
                    var elementView = GetItemView(item, index);
                    // Columna and Fila are 1-based, while Add takes a 0-based column and then a
                    // row. An element at Columna 2, Fila 3 lands at column 1, row 2.
                    this.Children.Add(elementView, elementoDashboard.Columna - 1, elementoDashboard.Fila - 1);
                    Grid.SetColumnSpan(elementView, elementoDashboard.Ancho);
                    Grid.SetRowSpan(elementView, elementoDashboard.Alto);

                    // Polls every 500 ms on a background task. The loop ends only once
                    // finishedLoading becomes true, whether set by the element or by the line
                    // after the wait.
                    var waitToFinish = Task.Run(async () =>
                    {
                        while (!elementoDashboard.finishedLoading)
                        {
                            await Task.Delay(500);
                        }
                    });
                    
                    int timeout = 15*1000;

                    if (await VersionManager.IsVersion21())
                        timeout = 4*1000;

                    await Task.WhenAny( waitToFinish, Task.Delay(timeout));

                    // Forced to true after a timeout so the polling task stops, and the element
                    // counts as done from then on.
                    elementoDashboard.finishedLoading=true;
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e,CustomLogPriority.Error);
            }
            finally
            {
                if (this.FinishedLoading!=null)
                {
                    this.FinishedLoading(this, EventArgs.Empty);
                }
            }
        }
            

        protected override void setGridSpacings()
        {
            this.ColumnSpacing = 1;
            this.RowSpacing = 1;

            var totalCount = this.ItemsSource.Count;
            int rowCount = 0;

            for (var index = 0; index < totalCount; index++)
            {
                var elementoDashboard = (ElementoDashboard)this.ItemsSource[index];

                // Example: Fila 2 with Alto 3 covers rows 2 to 4, so the grid needs at least 2 + 3
                // - 1 = 4 rows.
                var localRowCount = elementoDashboard.Fila + elementoDashboard.Alto - 1; //-1 to index the rows   

                if (rowCount < localRowCount)
                    rowCount = localRowCount;
            }

            if (this.RowDefinitions != null)
                this.RowDefinitions.Clear();
            else
                this.RowDefinitions = new RowDefinitionCollection();

            if (this.ColumnDefinitions != null)
                this.ColumnDefinitions.Clear();
            else
                this.ColumnDefinitions = new ColumnDefinitionCollection();

         

            for (var rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                this.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            for (var columnIndex = 0; columnIndex < MaxNumberItemsPerRow; columnIndex++)
            {
                this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }
        }
    }
}
