/*
 * Bindable name/value pair. Both properties raise change notices, so a chart bound to a collection
 * of these updates when a point's value is reassigned.
 */
using Prism.Mvvm;

namespace MyCar.Models
{
    public class ChartDataModel : BindableBase
    {
        private string _name;
        public string Name 
        { 
            get => _name; 
            set => SetProperty(ref _name, value); 
        }

        private double _value;
        public double Value 
        { 
            get => _value; 
            set => SetProperty(ref _value, value); 
        }

        /// <summary>
        /// The constructor assigns through the properties, but nothing can be subscribed yet, so no
        /// notice reaches a listener here.
        /// </summary>
        public ChartDataModel(string name, double value)
        {
            Name = name;
            Value = value;
        }
    }
}
