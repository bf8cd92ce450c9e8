/*
 * A stored computer record read by GetSelectedComputerFromDevice. Unlike Site, changing IsActive
 * here raises no notification.
 */
namespace PelteMex.Models
{
    public class Computer
    {
        private bool isActive = false;
        public string Id { get; set; }
        public string VocalDirectPcName { get; set; }
        public string VocalDirectPcIP { get; set; }
        public string Login { get; set; }
        public bool IsActive { get { return isActive; } set { isActive = value; } }
    }
}
