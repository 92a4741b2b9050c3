using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Threading;
using TextUtils;

namespace OTLoV
{
    /// <summary>
    /// The Source tab's rows: for each block with lines that the pattern matches, a header with
    /// the block's name, then those lines.
    /// </summary>
    public class Source_Representation : ObservableCollection<mvSource_Node>
    {
        private readonly Dispatcher _UI;
        private Regex _Filter;
        private string _Pattern;
        private StateObject _FilterState;
        private string _PreviousHeader;

        /// <summary>
        /// Changes to the collection happen on the UI dispatcher.
        /// </summary>
        public Source_Representation(Dispatcher UI)
        {
            _UI = UI;
        }

        public List<mvSource_Block> SourceData { get; set; }

        /// <summary>
        /// "" or null shows every line; anything else is a regular expression, and an invalid one
        /// throws.
        /// </summary>
        public string Pattern
        {
            get => _Pattern;
            set
            {
                _Filter = string.IsNullOrEmpty(value) ? null : new Regex(value);
                _Pattern = value;
            }
        }

        /// <summary>
        /// The pass that runs, with its progress; null when none runs.
        /// </summary>
        public StateObject FilterState => _FilterState;

        /// <summary>
        /// The header of the rows scrolled past, which Source_Adorner shows.
        /// </summary>
        public string PreviousHeader
        {
            get => _PreviousHeader;
            private set
            {
                _PreviousHeader = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PreviousHeader)));
            }
        }

        /// <summary>
        /// Stops the pass that runs; the rows stay as they were.
        /// </summary>
        public void Cancel()
        {
            StateObject state = _FilterState;
            if (state != null) state.Cancelled = true;
        }

        /// <summary>
        /// Stops the pass before, builds the rows on the calling thread and puts them in place in
        /// one step on the UI thread. At most MainWindow.Setting_LimitSourceTo lines are taken.
        /// </summary>
        public void StartProcessing()
        {
            Regex filter = _Filter;
            List<mvSource_Block> data = SourceData ?? new List<mvSource_Block>();
            var state = new StateObject("Filtering", data.Sum(b => (long)b.Count));
            StateObject previous = Interlocked.Exchange(ref _FilterState, state);
            if (previous != null) previous.Cancelled = true;
            try
            {
                state.Started = true;
                var rows = new List<mvSource_Node>();
                int lines = 0;
                foreach (mvSource_Block block in data)
                {
                    bool headed = block.Name == null;
                    for (int i = 0; i < block.Count && lines < MainWindow.Setting_LimitSourceTo; i++, state.Current++)
                    {
                        if (state.Cancelled) return;
                        if (filter != null && !filter.IsMatch(block[i])) continue;
                        if (!headed) rows.Add(new mvSource_NodeName { Name = block.Name, Position = rows.Count });
                        headed = true;
                        rows.Add(new MV_Source_Node_Single { Name = block[i], IsStart = i == 0, IsEnd = i == block.Count - 1, Position = rows.Count });
                        lines++;
                    }
                }
                _UI.Invoke(() => { if (!state.Cancelled) Replace(rows); });
                state.Finished = true;
            }
            finally
            {
                Interlocked.CompareExchange(ref _FilterState, null, state);
            }
        }

        private void Replace(List<mvSource_Node> Rows)
        {
            Items.Clear();
            foreach (mvSource_Node row in Rows) Items.Add(row);
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            UpdatePreviousHeader(0);
        }

        /// <summary>
        /// Takes the nearest header row at or before index, none when there is none.
        /// </summary>
        public void UpdatePreviousHeader(int index)
        {
            for (int i = Math.Min(index, Count - 1); i >= 0; i--)
                if (this[i] is mvSource_NodeName header)
                {
                    PreviousHeader = header.Name;
                    return;
                }
            PreviousHeader = null;
        }
    }
}
