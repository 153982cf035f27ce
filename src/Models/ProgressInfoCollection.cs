/*
 * Holds one ProgressInfo per id and computes totals over them. The dictionary holds the current
 * set: FindProgressInfo adds to it at once, while the observable list gets the entry later through
 * a background-priority dispatcher post, so the list can lag. Totals read the dictionary under its
 * lock. Because the totals have no setters, callers raise their change notifications through
 * OnTotalChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using LUE;
using LUE.Binder;

namespace AnalyzeUI.Engine.Models
{
    public class ProgressInfoCollection : ObservableCollection<ProgressInfo>
    {
        private readonly Dictionary<string, ProgressInfo> cache = new Dictionary<string, ProgressInfo>();

        public decimal TotalProgress
        {
            get
            {
                lock (cache)
                {
                    var items = cache.Values;
                    if (items.Count <= 0)
                    {
                        // An empty set reports 0 instead of dividing by zero.
                        return 0;
                    }

                    // Negative progress counts as 0 in the mean, so entries at 1, 0.5 and -0.2
                    // give (1 + 0.5 + 0) / 3 = 0.5.
                    return (decimal)items.Sum(x => Math.Max(0, x.Progress)) / items.Count;
                }
            }
        }

        public decimal TotalCount
        {
            get
            {
                lock (cache)
                {
                    return cache.Values.Sum(x => x.Total);
                }
            }
        }

        public decimal TotalCountRecovery
        {
            get
            {
                lock (cache)
                {
                    return cache.Values.Sum(x => x.TotalRecovery);
                }
            }
        }

        public ProgressInfo FindProgressInfo(string id)
        {
            lock (cache)
            {
                if (cache.TryGetValue(id, out var progressInfo))
                    return progressInfo;

                progressInfo = cache[id] = new ProgressInfo();
                MyApp.InvokeAsync(() =>
                {
                    this.Add(progressInfo);
                }, DispatcherPriority.Background);

                return progressInfo;
            }
        }

        /// <summary>
        /// Shared event args, reused on every notification.
        /// </summary>
        private static readonly PropertyChangedEventArgs totalProgressChangedArgs = new PropertyChangedEventArgs(nameof(TotalProgress));
        private static readonly PropertyChangedEventArgs totalCountChangedArgs = new PropertyChangedEventArgs(nameof(TotalCount));
        private static readonly PropertyChangedEventArgs totalCountRecoveryChangedArgs = new PropertyChangedEventArgs(nameof(TotalCountRecovery));
        internal void OnTotalChanged()
        {
            OnPropertyChanged(totalProgressChangedArgs);
            OnPropertyChanged(totalCountChangedArgs);
            OnPropertyChanged(totalCountRecoveryChangedArgs);
        }
    }
}
