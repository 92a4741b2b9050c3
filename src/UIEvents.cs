using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Timers;
using System.Windows.Threading;
using TextUtils;

namespace OTLoV
{
    /// <summary>
    /// Represents last filesystem state object, which triggered a UI stuf.
    /// </summary>
    public abstract class UITracker : INotifyPropertyChanged
    {
        private bool _Removing = false;
        /// <summary>
        /// A one-way latch. Only the first switch to true notifies and raises OnRemoving, while
        /// false and repeated true are ignored.
        /// </summary>
        public bool Removing
        {
            get => _Removing;
            set
            {
                if (value && !_Removing)
                {
                    _Removing = true;
                    NotifyPropertyChanged(nameof(Removing));
                    OnRemovingEvent();
                }
            }
        }

        protected void OnRemovingEvent()
        {
            if (OnRemoving != null) OnRemoving(this, EventArgs.Empty);
        }
        /// <summary>
        /// A public delegate field rather than an event, so any holder can replace or clear all
        /// subscribers.
        /// </summary>
        public EventHandler OnRemoving = null;

        public abstract string Name { get; }
        public abstract string Text { get; }
        public abstract bool Finished { get; }
        public abstract bool Started { get; }
        public abstract bool Cancelled { get; }

        #region INotifyPropertyChanged

        /// <summary>
        /// Notifies the UI about some property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify method.
        /// </summary>
        /// <param name="PropertyName">Property name to notify the uit about.</param>
        protected void NotifyPropertyChanged(string PropertyName = "")
        {
            // The default empty name tells WPF bindings that all properties changed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        #endregion

    }

    /// <summary>
    /// Represents one ProgressBar. It is intended to be used along with Progress state objects.
    /// The ProgressTracker supports tracking state objects, as long as those objects are State.Element.Progress_State objects.
    /// </summary>
    public class ProgressTracker : UITracker
    {
        #region Properties

        public override string Name => State.Name;

        public override string Text => State.Text;

        public override bool Finished => State.Finished;

        public override bool Started => State.Started;

        public override bool Cancelled => State.Cancelled;

        /// <summary>
        /// Last assigned state.
        /// </summary>
        public StateObject State { get; protected set; }

        /// <summary>
        /// Flag indicating if still in progress.
        /// </summary>
        public bool InProgress => !State.Finished;

        /// <summary>
        /// Current value in percents.
        /// </summary>
        public double Percent => Math.Round(State.Percent, 1);
        #endregion


        /// <summary>
        /// Create new custom progress bar. When shown in UI text can be changed along the process.
        /// </summary>
        public ProgressTracker(StateObject StateToTrack)
        {
            State = StateToTrack;
            State.OnNameChanged += NameChanged;
            State.OnTextChanged += TextChanged;
            State.OnCancelled += CancelledEvent;
            State.OnFinished += FinishedEvent;
            State.OnStarted += StartedEvent;
        }


        #region Methods

        /// <summary>
        /// Used by parent classe(s) to make sure that user is fully aware of what is percent done.
        /// </summary>
        public void TriggerReload()
        {
            // Percent has no change event of its own, so the Trackers refresh timer calls this on
            // each tick. Percent is rounded to one decimal, so 42.37 shows as 42.4.
            NotifyPropertyChanged("Percent");
        }


        protected void NameChanged(object Sender, EventArgs e)
        {
            NotifyPropertyChanged(nameof(Name));
        }
        protected void TextChanged(object Sender, EventArgs e)
        {
            NotifyPropertyChanged(nameof(Text));
        }
        protected void CancelledEvent(object Sender, EventArgs e)
        {
            NotifyPropertyChanged(nameof(Cancelled));
            // Cancelling or finishing latches Removing, which starts the delayed removal in
            // Trackers.
            Removing = true;
        }
        protected void FinishedEvent(object Sender, EventArgs e)
        {
            NotifyPropertyChanged(nameof(Finished));
            Removing = true;
        }
        protected void StartedEvent(object Sender, EventArgs e)
        {
            NotifyPropertyChanged(nameof(Started));
        }
        #endregion
    }

    /// <summary>
    /// Represents UIInformation that short time showed error.
    /// 
    /// </summary>
    public class ErrorTracker : UITracker
    {
        #region Properties

        private string _Name, _Text;
        private Timer _Timer;
        public override string Name => _Name;

        public override string Text => _Text;

        public override bool Started => true;

        public override bool Cancelled => false;

        public override bool Finished => _Finished;
        private bool _Finished = false;

        #endregion

        /// <summary>
        /// The System.Timers.Timer fires on a pool thread, so Removing and its events are raised
        /// off the UI thread. TimeToShow must be above zero, or setting Interval throws.
        /// </summary>
        public ErrorTracker(string Name, TimeSpan TimeToShow, string Text = null)
        {
            _Name = Name;
            _Text = Text;

            _Timer = new Timer() { Interval = TimeToShow.TotalMilliseconds };
            _Timer.Elapsed += TimerTick;
            _Timer.Start();
        }

        private void TimerTick(object Sender, EventArgs e)
        {
            Removing = true;
            // Stopping after the first tick makes the notice expire once, and Removing would
            // ignore repeats anyway.
            _Timer.Stop();
        }
    }



    /// <summary>
    /// List of of Trackers.
    /// </summary>
    public class Trackers : ObservableCollection<UITracker>, INotifyPropertyChanged
    {
        private DispatcherTimer _RefreshTimer;
        private Dispatcher _UI;

        /// <summary>
        /// Trackers to update Progress bars on state object progress change.
        /// </summary>
        /// <param name="UI">UI dispatcher object. So Background event always starts on that dispatcher.</param>
        public Trackers(Dispatcher UI)
        {
            // A DispatcherTimer ticks on the dispatcher of the thread that constructs it, so
            // Trackers must be created on the UI thread.
            _RefreshTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = MainWindow.Setting_UIUpdateInterval };
            _RefreshTimer.Tick += RefreshTimer_Tick;
            _UI = UI;
        }

        /// <summary>
        /// On refresh timer tick update all progress bars.
        /// </summary>
        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            foreach (UITracker tracker in this)
                if (tracker is ProgressTracker)
                    (tracker as ProgressTracker).TriggerReload();
            // The timer goes idle when the list is empty, and Add starts it again.
            if (this.Count == 0) _RefreshTimer.Stop();
        }


        /// <summary>
        /// Add new progress bar to current list...
        /// </summary>
        /// <param name="item">New progress bar.</param>
        public new void Add(UITracker item)
        {
            // This hides the base Add. Adding through a Collection reference skips the removal
            // hook and the timer start.
            base.Add(item);
            item.OnRemoving += ItemRemoving;
            _RefreshTimer.Start();
        }

        /// <summary>
        /// Only latches Removing. The tracker leaves the list about five seconds later.
        /// </summary>
        public void Remove(UITracker item)
        {
            item.Removing = true;
        }

        protected void ItemRemoving(object Sender, EventArgs e)
        {
            // Removal waits 5000 ms so a finished or expired notice stays visible for a while.
            // Elapsed runs on a pool thread.
            System.Timers.Timer tmr = new System.Timers.Timer(5000);
            tmr.Elapsed += (object ss, ElapsedEventArgs ee) =>
            {
                ActualRemove(Sender as UITracker);
                tmr.Stop();
            };
            tmr.Start();
        }

        protected void ActualRemove(UITracker item)
        {
            // The list is bound to the UI, so the actual removal and the count check are queued on
            // the UI dispatcher.
            _UI.BeginInvoke(new Action(() =>
            {
                base.Remove(item);
                if (this.Count == 0) _RefreshTimer.Stop();
            }));
        }

    }
}
