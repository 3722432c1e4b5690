/*
 * Declares the event processor's contract and the delegates and args its events use. Callers start
 * and stop it, read EventsStore, and listen for ExtractionCompleted, which passes the list of
 * events, and for ProcessingCompleted.
 */
using System;
using System.Collections.Generic;
using Almelio.Desktop.Media.Database;

namespace Almelio.Desktop.BackgroundApp.Processing
{
    public delegate void ExtactionCompletedEventHandler(object sender, IList<Event> events);

    public delegate void NewEventCreatedEventHandler(object sender, NewEventArgs e);

    /// <summary>
    /// Carries a single event to NewEventCreatedEventHandler subscribers.
    /// </summary>
    public class NewEventArgs : EventArgs
    {
        public Event Event { get; set; }
    }

    /// <summary>
    /// Groups the scanned footage into events and hands them to the event list.
    /// </summary>
    public interface IEventProcessor
    {
        bool IsInitialized { get; }
        IList<Event> EventsStore { get; }
        event ExtactionCompletedEventHandler ExtractionCompleted;
        event EventHandler ProcessingCompleted;
        void SetOldEvents();
        IList<IMediaObjectBase> SelectBestFootage(List<IMediaObjectBase> preEventList);
        void Start();
        void Stop();
    }
}
