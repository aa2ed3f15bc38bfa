using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using Zalmevik.DirectControl.GroupPolicy.UI;

namespace Security.Tests.GroupPolicy
{
    /// <summary>
    /// The policy pages, panels and dialogs lay themselves out from their own layout
    /// resources (ComponentResourceManager of their class); each one that has such resources opens.
    /// </summary>
    public class PolicyFormLayoutTests
    {
        [Fact]
        public void EveryPolicyFormWithLayoutResourcesOpens()
        {
            Assembly ui = typeof(PolicyPage).Assembly;
            var names = new HashSet<string>(ui.GetManifestResourceNames());
            var failures = new List<string>();
            int opened = 0;
            foreach (Type type in ui.GetTypes().Where(t => typeof(Control).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters
                                                         && names.Contains(t.FullName + ".resources")))
            {
                ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (ctor == null)
                    continue;
                try
                {
                    using ((Control)ctor.Invoke(null))
                        opened++;
                }
                catch (Exception ex)
                {
                    failures.Add(type.Name + ": " + (ex.InnerException ?? ex).GetType().Name + " " + (ex.InnerException ?? ex).Message);
                }
            }
            Assert.True(failures.Count == 0, string.Join("\n", failures));
            Assert.True(opened >= 40, opened.ToString());
        }
    }
}
