/*
 * Base of the view models (ViewModel, ModelViewer, ModelPrint, PhotoData, BarcodeModel): raises
 * PropertyChanged for the property name it is given.
 */
using System.ComponentModel;

namespace DaltaTix
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
