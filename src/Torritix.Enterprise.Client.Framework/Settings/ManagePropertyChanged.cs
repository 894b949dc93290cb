/*
 * Gives property setters a helper that stores a value and raises the paired changed flag, setting
 * the flag to true on every call even when the value is unchanged. The delegate overload also
 * clears the cached delegate so it can be rebuilt from the new expression.
 */
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using System;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    internal class ManagePropertyChanged
    {
        protected ManagePropertyChanged()
        {

        }

        protected void SetValue<T>(out bool isChanged, out T property,  T value)
        {
            property = value;
            isChanged = true;
        }

        protected void SetValue<T>(out bool isChanged, out T function, out System.Linq.Expressions.Expression<T> expression, System.Linq.Expressions.Expression<T> value) where T : Delegate 
        {
            function = default(T);
            expression = value;
            isChanged = true;
        }

    }
}
