/*
 * Drives the CustomNavigation singleton through a create flow's page list and checks what
 * RedirectToBack returns at each step: a view model carrying the same content object, then null
 * once no earlier page is left. The singleton is shared, so its list is cleared first.
 */
using System.Collections.Generic;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.Processing;
using Almelio.Desktop.BackgroundApp.ViewModel;
using Almelio.Desktop.Media.Database;
using Xunit;

namespace Almelio.Tests.Create
{
    public class CustomNavigationTests
    {
        /// <summary>
        /// Footage → Themes → Tracks → Summary, then "change footage" and Done back to Summary:
        /// Back goes to Tracks, then Themes, each with the session's content, then to the footage.
        /// </summary>
        [Fact]
        public void BackReturnsToThePageBeforeWithTheSessionContent()
        {
            var nav = CustomNavigation.Instance;
            nav.ClearNavList();
            var content = new SessionContent { ThemeID = 1, photoSrcPath = new List<IImageObject>(), videoSrcPath = new List<IVideoObject>(), unselectedSrcPath = new List<IMediaObjectBase>() };
            nav.UpdateNavList(PageName.Footage);
            // The stored entry is built from the content's lists before null is added to the
            // unselected list; the assertion after Back expects that entry's unselected list to be
            // empty.
            nav.SessionPhotosVideos.Add(new SessionPhotoVideoItems(content.photoSrcPath, content.videoSrcPath, content.unselectedSrcPath));
            content.unselectedSrcPath.Add(null);
            nav.UpdateNavList(PageName.Themes);
            nav.UpdateNavList(PageName.Tracks);
            nav.UpdateNavList(PageName.Summary);
            nav.RemoveLastPage();

            // Each Back returns a view model for the page before, built with the very same content
            // object; after two calls the last page in the list is Footage.
            Assert.Same(content, Assert.IsType<TracksViewModel>(nav.RedirectToBack(content)).SessionContent);
            Assert.Same(content, Assert.IsType<MoviesThemesViewModel>(nav.RedirectToBack(content)).SessionContent);
            Assert.Equal(PageName.Footage, nav.GetLastPage());
            Assert.Empty(nav.SessionPhotosVideos[0].SessionUnselected);

            nav.ClearNavList();
            nav.UpdateNavList(PageName.Events);
            // With Events as the only page, Back returns null both times, so a one-page list
            // neither throws nor yields a page.
            Assert.Null(nav.RedirectToBack(content));
            Assert.Null(nav.RedirectToBack(content));
        }
    }
}
