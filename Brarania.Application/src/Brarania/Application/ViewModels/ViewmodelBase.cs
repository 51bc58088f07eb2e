/*
 * Common base for the application's view models: raises PropertyChanged for bound properties,
 * supplies an error handler and the installed hood image path, and exposes a bitmap that
 * subclasses draw on first read through DrawPicture.
 */
using System.ComponentModel;
using System.Windows.Media.Imaging;
using Brarania.BusinessLayerEntities;
using Welvidor.GlobalEntities;

namespace Brarania.Application.ViewModels
{
    public abstract class ViewmodelBase : INotifyPropertyChanged
    {
        protected BitmapImage m_Image;
        protected static object lockker = new object();

        public IErrorHandler m_ErrorHandler = new ErrorHandler();

        public abstract void DrawPicture();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Copied to a local first so a handler removed between the null check and the call
            // cannot cause a null invocation.
            var propertyChanged = PropertyChanged;
            propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string HoodImage
        {
            get
            {
                var imagesPath = InstallationInfo.GetInstance().GetInstallationDirectory();
                var file = imagesPath + @"\Resources\hood_img.jpg";
                return file;
            }
        }

        protected void CopyStreamToImage()
        {
        }


        /// <summary>
        /// The getter calls DrawPicture only while m_Image is null; if the subclass leaves it null,
        /// every read calls DrawPicture again and returns null.
        /// </summary>
        public BitmapImage Image
        {
            get
            {
                if (m_Image == null)
                    DrawPicture();
                return m_Image;
            }
            set
            {
                if (m_Image != value)
                {
                    m_Image = value;
                    OnPropertyChanged(nameof(Image));
                }
            }
        }
    }
}
