/*
 * Wraps an ObservableCollection of checkable items and exposes one tri-state CheckBoxChecked that
 * summarises them: false when empty, the shared value when all items agree, and null when they are
 * mixed. Setting it pushes a definite value to every item. AddRange subscribes to each added item,
 * so any IsChecked change raises the summary again.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Rentenia.ViewModels.Utility
{
    public class SelectableObservableCollection<T> : ObservableObject where T : ObservableObject, ISelectableItem
    {
        public ObservableCollection<T> Items { get; } = new ObservableCollection<T>();
        public bool? CheckBoxChecked
        {
            get
            {
                // empty
                if(Items.Count == 0)
                {
                    return false;
                }

                // Distinct IsChecked values: one entry means all items agree, two means mixed; for
                // example, [true, false, true] gives null.
                var checkedItems = Items.Select((item) => item.IsChecked).Distinct().ToList();

                // All items have same checkbox state; returning it.
                if (checkedItems.Count == 1)
                {
                    return checkedItems.Single();
                }

                // mixed state.
                return null;
            }
            set
            {
                // Null (mixed) cannot be pushed down to the items, so the setter ignores it.
                if (value == null)
                {
                    return;
                }
                // value is definitely booleen.
                foreach (var item in Items)
                {
                    item.IsChecked = value.Value;
                }
                // Raised once after the loop as well, so bindings read the summary again.
                OnPropertyChanged(nameof(CheckBoxChecked));
            }
        }

        public void AddRange(IEnumerable<T> list)
        {
            foreach (var item in list)
            {
                Items.Add(item);
                // Only items added through AddRange are tracked; ones added to Items directly do
                // not update the summary.
                item.PropertyChanged += (_, args) =>
                {
                    if (args.PropertyName == nameof(ISelectableItem.IsChecked))
                    {
                        OnPropertyChanged(nameof(CheckBoxChecked));
                    }
                };
            }
            OnPropertyChanged(nameof(CheckBoxChecked));
        }
    }
}
