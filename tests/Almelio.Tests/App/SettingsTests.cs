/*
 * Checks that the settings window's model adds and removes scan folders in the grabber config file
 * and broadcasts a reinit notification after each change. The messenger is global, so the test
 * records notifications under its own registration and unregisters in finally whatever the asserts
 * do.
 */
using System.Collections.Generic;
using Almelio.Desktop.BackgroundApp.Controls.SettingsForm;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.Providers;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

namespace Almelio.Tests.App
{
    [Collection("AppData")]
    public class SettingsTests
    {
        /// <summary>
        /// The settings window's scan folders: one added and one removed in the grabber config
        /// (ConfigService.UpdateJsonConfig), each followed by the message on which the events are gathered anew.
        /// </summary>
        [Fact]
        public void ScanFolderIsAddedAndRemovedInGrabberConfig()
        {
            using (var tree = new MediaTree())
            {
                var first = tree.Dir("first");
                var second = tree.Dir("second");
                // The config starts with only the first folder, so the expected lists also show
                // order: an added folder goes after the existing ones.
                tree.WriteGrabberConfig(first);
                var sent = new List<string>();
                // Every NotificationMessage sent during the test is recorded, so the final
                // assertion of exactly two also proves no other notification went out.
                Messenger.Default.Register<NotificationMessage>(this, m => sent.Add(m.Notification));
                try
                {
                    var model = new SettingsModel(new UserSettings());

                    model.AddFolder(second);
                    Assert.Equal(new[] { first, second }, ConfigService.GetFoldersFromConfig());

                    model.RemoveFolder(first);
                    Assert.Equal(new[] { second }, ConfigService.GetFoldersFromConfig());
                    // The model's own Folders list is checked too, showing it follows the file
                    // after a removal.
                    Assert.Equal(new[] { second }, model.Folders);
                    Assert.Equal(new[] { Message.REINIT_EVENTS.Notification, Message.REINIT_EVENTS.Notification }, sent);
                }
                finally
                {
                    Messenger.Default.Unregister(this);
                }
            }
        }
    }
}
