/*
 * A row of the download list: FileName and Progress call OnPropertyChanged only when the value
 * actually changes, so bound list cells refresh as Session_FileTransferProgress updates them.
 */
using System;

namespace VIEW
{
    public class DownloadProgressItem : VmBase
    {
        private string fileName;
        private int progress;

        public DownloadProgressItem()
        {
        }

        public string FileName
        {
            get { return fileName; }
            set
            {
                if (FileName != value)
                {
                    fileName = value;
                    OnPropertyChanged("FileName");
                }
            }
        }

        public int Progress
        {
            get { return progress; }
            set
            {
                if (Progress != value)
                {
                    progress = value;
                    OnPropertyChanged("Progress");
                }
            }
        }
    }
}
