/*
 * Four PolicyContext kinds that differ only in how they read or write the first value: on/off
 * flags, booleans, strings and integers. Each passes its arguments straight to the base
 * constructor.
 */
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins
{
    public class EnablePolicyContext : PolicyContext
    {
        public EnablePolicyContext(RegistryKey regKey, string valueName, params string[] additionalValueNames)
            : base(regKey, valueName, additionalValueNames)
        {
        }

        public override bool? CheckPolicyEnabled()
        {
            // Null and false from the base (nothing set, or a delete marker) pass through; only a
            // present value is checked further.
            bool? enabled = base.CheckPolicyEnabled();

            if (enabled == null)
            {
                return null;
            }

            //if policy is enabled (Value or Del.Value exists), then check value data
            if (enabled == false)
            {
                return false;
            }

            var value = base.GetValue() as int?;
            // Data of 1 gives true, any other int gives false, and non-int data such as a string
            // counts as enabled.
            return (value == null) ? true : (value == 1);
        }

        public override void SetEnabled(params object[] values)
        {
            // The caller's arguments are ignored: 1 is written to the first name and any
            // additional names are deleted.
            base.SetEnabled(new object[]{1});
        }
    }

    public class BooleanPolicyContext : PolicyContext
    {
        public BooleanPolicyContext(RegistryKey regKey, string valueName, params string[] additionalValueNames)
            : base(regKey, valueName, additionalValueNames)
        {
        }

        public override object GetValue(int index = 0)
        {
            if (index == 0)
            {
                // Index 0 returns the boxed bool? from GetValueAsBoolean, so non-int data yields
                // null.
                return base.GetValueAsBoolean(0);
            }

            return base.GetValue(index);
        }
    }

    public class StringPolicyContext : PolicyContext
    {
        public StringPolicyContext(RegistryKey regKey, string valueName, params string[] additionalValueNames)
            : base(regKey, valueName, additionalValueNames)
        {
        }
    }

    public class NumericPolicyContext : PolicyContext
    {
        public NumericPolicyContext(RegistryKey regKey, string valueName, params string[] additionalValueNames)
            : base(regKey, valueName, additionalValueNames)
        {
        }

        public override object GetValue(int index = 0)
        {
            if (index == 0)
            {
                // Index 0 returns an int? that is null for non-int data; other indexes give the
                // raw cached object.
                return base.GetValueAsInt32(0);
            }

            return base.GetValue(index);
        }
    }
}
