/*
 * Describes a server site with its ports and edit permissions, which SitesStore serializes to
 * sites.conf. Only IsActive raises PropertyChanged, so bound views refresh when the active site
 * changes but not when other properties are edited in place.
 */
using System.ComponentModel;
using PelteMex.Classes;

namespace PelteMex.Models
{
    public class Site : INotifyPropertyChanged
    {
        private bool isActive = false;
        public string Id { get; set; }
        public string Name { get; set; }
        public string URL { get; set; }
        public string Login { get; set; }
        public int ServerPort { get; set; }
        public int CommandPort { get; set; }
        public int AudioPort { get; set; }
        public bool CanEditName { get; set; }
        public bool CanEditProperties { get; set; }
        public bool ShowProperties { get; set; }

        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActive")); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
