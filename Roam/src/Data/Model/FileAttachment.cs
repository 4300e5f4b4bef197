using System;
using System.ComponentModel;
using System.IO;
using PropertyChanged;
using Roam.RestApi.DataTransferObjects;
using Roam.Utils;
using Xamarin.Forms;

namespace Roam.Data.Model
{
    public class FileAttachment : INotifyPropertyChanged
    {
        /// <summary>
        /// The id that can be used to download the file from an offline source
        /// </summary>
        public string FileId { get; set; }

        /// <summary>
        /// true if the file is stored on the server and must be downloaded,
        /// false if it is stored only on the device 
        /// </summary>
        public bool IsOnline { get; set; }

        public string FileName { get; set; }

        public string LocalFilePath { get; set; }

        [DependsOn(nameof(FileName))]
        public bool IsImage=>FileName.HasImageExtension(); 

        public byte[] Data { get; set; }

        public byte[] ThumbnailData { get; set; }

        [DependsOn(nameof(ThumbnailData), nameof(FileName))]
        public ImageSource ThumbnailImageSource
        {
            get
            {
                // Without thumbnail bytes, this falls back to an icon chosen from the file name.
                // The stream factory builds a fresh MemoryStream over the same bytes each time, so
                // the image can be loaded more than once.
                return ThumbnailData== null?
                    FileName.FileTypeThumbnail() : 
                    ImageSource.FromStream(()=> new MemoryStream(ThumbnailData));
            }
        }
        [DependsOn(nameof(Data))]
        public ImageSource FullImageSource
        {
            get { return Data == null ? null : ImageSource.FromStream(() => new MemoryStream(Data)); }
        }

        /// <summary>
        /// Keeps subscribed handlers out of binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
