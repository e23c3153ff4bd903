/*
 * Describes one report header field: whether it is printed, its display name, the name passed
 * elsewhere as a resource key, the chosen text and a bindable list of candidate texts. Candidates
 * are kept unique and capped at MaxContentNum, either by checking a given text or by generating
 * one from Name with a numeric suffix. Used raises a property change notification for bindings.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace MelviRix.Report
{
    public class ReportInfoItem : INotifyPropertyChanged
    {
        public bool Used
        {
            get
            {
                return used;
            }
            set
            {
                // A notification is raised on every set, even when the value does not change.
                used = value;
                this.OnPropertyChanged("Used");
            }
        }
        public string Name { get; private set; }
        public string InnerName { get; private set; }

        /// <summary>
        /// Unlike Used, setting this raises no change notification.
        /// </summary>
        public string SelectedContent
        {
            get { return selected; }
            set { selected = value; }
        }

        public ObservableCollection<ContentItem> ContentItems { get; set; }

        /// <summary>
        /// used defaults to true, and SelectedContent starts as an empty string rather than null.
        /// </summary>
        public ReportInfoItem(string innerName, string name, bool used = true)
        {
            Name = name;
            InnerName = innerName;
            Used = used;
            SelectedContent = "";
            ContentItems = new ObservableCollection<ContentItem>();
        }

        /// <summary>
        /// Adds a generated entry that no current entry matches, and does nothing once
        /// MaxContentNum entries exist.
        /// </summary>
        public void AddContentItem()
        {
            if (ContentItems.Count < MaxContentNum)
            {
                ContentItems.Add(new ContentItem(MakeUniqueContent()));
            }
        }

        public void AddContentItem(string content)
        {
            // Null, empty and duplicate texts are ignored, as are additions once the list is full;
            // no error is reported.
            if (content != null && content.Length > 0 && !ContainContent(content) && ContentItems.Count < MaxContentNum)
            {
                ContentItems.Add(new ContentItem(content));
            }
        }

        public void RemoveContentItem(ContentItem item)
        {
            // ContentItem does not override Equals, so only the same instance is found and
            // removed.
            if (ContentItems.Contains(item))
            {
                ContentItems.Remove(item);
            }
        }

        public bool ContainContent(string content)
        {
            bool exist = false;
            // An exact, case-sensitive match against each entry in turn.
            foreach (var item in ContentItems)
            {
                if (item.Content == content)
                {
                    exist = true;
                    break;
                }
            }
            return exist;
        }

        private string MakeUniqueContent()
        {

            var itemContent = Name;
            var number = 1;
            string defaultNumberStr = "";
            // With Name "Title" and entries "Title" and "Title001", the loop tries "Title", then
            // "Title001", then returns "Title002"; the suffix is zero-padded to three digits.
            while (ContainContent(itemContent + defaultNumberStr))
            {
                defaultNumberStr = (number++).ToString("000");
            }
            return itemContent + defaultNumberStr;


        }
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
        private bool used;
        private string selected;
        /// <summary>
        /// The cap is static and public, so changing it changes the limit for every item's list.
        /// </summary>
        public static int MaxContentNum = 50;
    }
    public class ContentItem
    {
        public string Content
        {
            get
            {
                return content;
            }
            set
            {
                content = value;
            }
        }
        public ContentItem(string content)
        {
            Content = content;
        }

        private string content;
    }
}
