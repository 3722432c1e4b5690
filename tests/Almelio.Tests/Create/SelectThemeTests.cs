/*
 * Checks that the theme page, opened with empty session content, falls back to the manual create
 * flow and passes that flow to its theme tiles. The shared ThemesContext list is replaced by a
 * single theme for the test and put back in finally, so other tests see the original.
 */
using System.Collections.Generic;
using System.Threading;
using Almelio.Desktop.BackgroundApp.Controls.Tiles;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.Processing;
using Almelio.Desktop.BackgroundApp.ViewModel;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using Almelio.Desktop.ReportingSystem;
using Xunit;

namespace Almelio.Tests.Create
{
    public class SelectThemeTests
    {
        /// <summary>
        /// Opened without a flow (Summary's "change theme", Back), the page's flow is the default one,
        /// and its theme tiles carry that flow too.
        /// </summary>
        [Fact]
        public void ThemeTilesGetThePagesDefaultedFlow()
        {
            List<Theme> saved = ThemesContext.Instance.ThemeDb;
            ThemesContext.Instance.ThemeDb = new List<Theme> { new Theme { id = "1", title = "Sunny" } };
            try
            {
                var vm = new MoviesThemesViewModel(new SessionContent());
                // Polls IsLoading every 100 ms for at most 10 seconds before reading the tiles.
                for (int i = 0; i < 100 && vm.IsLoading; i++)
                    Thread.Sleep(100);
                // Exactly one tile is expected, built from the one theme placed in ThemesContext.
                var tile = Assert.IsType<ThemeTileViewModel>(Assert.Single(vm.ThemeList.ControlList));
                Assert.Equal(CreateFlow.manual, vm.createFlow);
                Assert.Equal(vm.createFlow, tile.CreateFlow);
            }
            finally
            {
                ThemesContext.Instance.ThemeDb = saved;
            }
        }
    }
}
