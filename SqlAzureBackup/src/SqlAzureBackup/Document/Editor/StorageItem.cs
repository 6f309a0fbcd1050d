/*
 * A bindable display item for one Azure blob container. It raises PropertyChanged for Name, Icon
 * and ToolTip only when a value actually changes. The container constructor takes only the
 * container's name, and Clone/CopyTo copy the name and icon but not the tooltip.
 */
using System;
using System.ComponentModel;
using Microsoft.WindowsAzure.StorageClient;

namespace Devart.SqlAzureBackup.Document.Editor {
    public sealed class StorageItem : INotifyPropertyChanged {

        private string _name;
        private string _icon;
        private string _toolTip;

        public StorageItem() { }

        /// <summary>
        /// A null container throws ArgumentNullException without a parameter name.
        /// </summary>
        public StorageItem(CloudBlobContainer c) {
            if (c == null) throw new ArgumentNullException();
            _name = c.Name;
            this.UpdateState();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name {
            get { return _name; }
            set {
                // The equality check suppresses repeated notifications: setting "logs" twice
                // raises PropertyChanged once.
                if (_name != value) {
                    _name = value;
                    if (this.PropertyChanged != null)
                        this.PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }

        public string Icon {
            get { return _icon; }
            set {
                if (_icon != value) {
                    _icon = value;
                    if(this.PropertyChanged != null)
                        this.PropertyChanged(this, new PropertyChangedEventArgs("Icon"));
                }
            }
        }

        public string ToolTip {
            get { return _toolTip; }
            set {
                if (_toolTip != value) {
                    _toolTip = value;
                    if(this.PropertyChanged != null)
                        this.PropertyChanged(this, new PropertyChangedEventArgs("ToolTip"));
                }
            }
        }

        public StorageItem Clone() {
            StorageItem item = new StorageItem();
            CopyTo(item);
            return item;
        }

        /// <summary>
        /// Assigning through the setters makes the target raise PropertyChanged for each value that
        /// actually differs.
        /// </summary>
        public void CopyTo(StorageItem item) {
            item.Name = this._name;
            item.Icon = this._icon;
            item.UpdateState();
        }

        /// <summary>
        /// Returning the name lets WPF controls show items that have no template as the container
        /// name.
        /// </summary>
        public override string ToString() {
            return _name;
        }

        private void UpdateState() {}
    }
}
