using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using BelroFen.Managers;
using BelroFen.Models;
using BelroFen.Services.Settings;
using BelroFen.ViewModels;
using BelroFen.Views;
using Xamarin.Forms;
using Xunit;

namespace BelroFen.Tests
{
    public class BindingTests
    {
        public BindingTests()
        {
            Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory().FullName);
            Forms.Init(null, null);
        }

        // AlarmsView saves every accepted filter but the no-save one over the menu's personalized
        // filter, so the filter page must hand back the id it was given.
        [Fact]
        public Task AcceptedOnTheFlyAlarmFilterKeepsItsNoSaveId() => Device.InvokeOnMainThreadAsync(async () =>
        {
            // Nothing answers on port 1, so the page loads its periods offline.
            new AppSettings { Server = "http://127.0.0.1", Port = "1" };
            new AppInitializer(new AppSettings());
            var page = new FilterAlarmsView(SignalsVM.GetOnTheFlyFilter(new List<Signal>()), DateTime.UtcNow.AddMinutes(1), true, true);
            AlarmFilter accepted = null;
            page.AcceptClicked += filter => accepted = filter;
            await new NavigationPage(new ContentPage()).PushAsync(page);

            // OK is ignored until the pickers have loaded.
            for (int i = 0; i < 100 && accepted == null; i++)
            {
                await Task.Delay(100);
                ((IMenuItemController)page.ToolbarItems[0]).Activate();
            }

            Assert.Equal(AlarmManager.idNoSaveFilter, accepted.Id);
        });
    }
}
