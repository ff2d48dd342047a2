/*
 * Exposes a settable ConfigStruct on an object that raises property-change notifications.
 */
using System.ComponentModel;

namespace VirtualPuck.Config
{
    public interface IConfigRef : INotifyPropertyChanged
    {
        ConfigStruct Config { get; set; }
    }
}
