/*
 * Checks that a new MainViewModel takes its address and URL-bar setting from Config and starts in
 * Loading, and that its setters notify bindings.
 */
using System.Collections.Generic;
using BelleLix.DataTypes.Enums;
using BelleLix.ViewModels;
using Xunit;

namespace BelleLix.Tests
{
    public class MainViewModelTests
    {
        [Fact]
        public void StartsLoadingTheConfiguredServer_WithTheUrlBarSetting()
        {
            TestSettings.Write(new { ServerUrl = "https://psd.example/", IsUrlBarEnabled = true });

            // The settings are read in the constructor, so the file must be written before it.
            MainViewModel vm = new();

            Assert.Equal("https://psd.example/", vm.Url);
            Assert.Equal(MainWindowState.Loading, vm.State);
            Assert.True(vm.IsUrlBarEnabled);
            Assert.False(vm.IsUrlBarVisible);
        }

        [Fact]
        public void ChangesRaisePropertyChanged_SoTheBoundViewFollows()
        {
            MainViewModel vm = new();
            List<string?> changed = [];
            vm.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

            vm.State = MainWindowState.NoConnectionError;
            vm.Url = "https://psd.example/other";
            vm.IsUrlBarVisible = true;

            // The names come from CallerMemberName, in the order the setters ran.
            Assert.Equal(["State", "Url", "IsUrlBarVisible"], changed);
        }
    }
}
