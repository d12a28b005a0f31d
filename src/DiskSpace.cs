/*
 * Accumulates a byte cost split between the system drive and the install drive, with TotalBytes as
 * their sum; Add changes it in place, so the copy constructor gives a separate accumulator.
 */
namespace EmbeddedUI
{
    public class DiskSpace
    {
        public DiskSpace(long systemCost, long installCost)
        {
            SystemDriveCost = systemCost;
            InstallDriveCost = installCost;
        }
        /// <summary>
        /// Puts the whole cost on one drive: true with 500 gives InstallDriveCost 500 and
        /// SystemDriveCost 0.
        /// </summary>
        public DiskSpace(bool installDrive,long cost)
        {
            SystemDriveCost = installDrive ? 0 : cost;
            InstallDriveCost = installDrive ? cost : 0;
        }
        public DiskSpace(DiskSpace other)
        {
            SystemDriveCost = other.SystemDriveCost;
            InstallDriveCost = other.InstallDriveCost;
        }
        public long SystemDriveCost { get; private set; }
        public long InstallDriveCost { get; private set; }
        public long TotalBytes => SystemDriveCost + InstallDriveCost;
        public void Add(bool installDrive, long cost)
        {
            if (installDrive)
                InstallDriveCost += cost;
            else 
                SystemDriveCost += cost;
        }
        public void Add(DiskSpace other)
        {
            SystemDriveCost += other.SystemDriveCost;
            InstallDriveCost += other.InstallDriveCost;
        }
    }
}
