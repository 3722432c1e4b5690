/*
 * Checks the Events store in two ways. Adding events while enumerating EventDb must not throw, and
 * SetEventsAsOld must clear IsNew on every stored event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Almelio.Desktop.Media.Database;
using Xunit;

namespace Almelio.Tests.Media
{
    public class EventsTests
    {
        [Fact]
        public void SetEventsAsOldMarksEveryEventAndEnumerationSurvivesAdds()
        {
            IEvents events = new Events();
            events.AddEventObject(new Event { EventName = "a", EventDate = DateTime.Today, Footage = new List<IMediaObjectBase>(), IsNew = true });
            events.AddEventObject(new Event { EventName = "b", EventDate = DateTime.Today, Footage = new List<IMediaObjectBase>(), IsNew = true });

            // A scan adding while a screen reads: the reader walks a copy.
            foreach (var e in events.EventDb)
            {
                // Each of the two original events adds one copy during the loop, which gives the
                // four events asserted below.
                events.AddEventObject(new Event { EventName = e.EventName + "2", IsNew = true });
            }
            events.SetEventsAsOld();

            Assert.Equal(4, events.EventDb.Count);
            Assert.DoesNotContain(events.EventDb, e => e.IsNew);
            // The first event was built with an empty Footage list, so it has no best footage.
            Assert.Empty(events.EventDb.First().BestFootage);
        }
    }
}
