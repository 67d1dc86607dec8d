/*
 * Plain data holders for an update description: an array of files, each with a name, checksum and
 * size.
 */
namespace VellaLix
{
   public class UpdateInfo
    {
        public UpdateFile[] files { get; set; }
    }

    public class UpdateFile
    {
        public string name { get; set; }
        public string checksum { get; set; }
        public long size { get; set; }
    }

}
