using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Zalmevik.DirectAuthorize.Wrapper.Common
{
    /// <summary>
    /// Base of the wrappers' view models: property change notification for data binding.
    /// </summary>
    public class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Sets the field and raises PropertyChanged for the name when the value changes.
        /// </summary>
        protected void ChangeProperty<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            OnPropertyChanged(propertyName);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The changed property's name is that of the property the expression reads, e.g.
        /// IsPropertyMatched(e.PropertyName, () => model.IsDnsAutomaticObtained).
        /// </summary>
        public bool IsPropertyMatched<T>(string propertyName, Expression<Func<T>> property)
        {
            var member = property.Body as MemberExpression;
            return member != null && string.Equals(member.Member.Name, propertyName, StringComparison.Ordinal);
        }
    }
}
