using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using Xunit;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Mobile;
using Zalmevik.Cloud.Mobile.View.SetupWizardPage;

namespace Security.Tests.Mobile
{
    /// <summary>
    /// 094's setup wizard drives the connector's settings. Its web proxy page model (the
    /// setup module behind the wizard pages) takes the values the page puts in, marks the
    /// connection test for a rerun, and on Next stores them in the connector's settings (the
    /// registry; Mono keeps its own under MONO_REGISTRY_PATH) and points this process's web
    /// requests at that proxy; the next wizard run starts from the stored values.
    /// </summary>
    public class ConnectorSetupWizardTests
    {
        private static object NewSetupModule()
        {
            var type = typeof(ISetupWizardView).Assembly.GetType("Zalmevik.Cloud.Mobile.Model.SetupWizardModule.SetupProxyByCode", true);
            return Activator.CreateInstance(type, new object[] { true });
        }

        [Fact]
        public void WebProxyPage_Next_StoresProxyAndUsesIt()
        {
            int port = new Random().Next(20000, 60000);
            var module = NewSetupModule();
            var page = (IWebProxyPageModel)module;
            var test = (IConnectionTestModel)module;
            test.IsAutoRestartTest = false;

            page.UserEnabled = true;
            page.Address = "127.0.0.1";
            page.Port = port;
            page.UserName = "proxyuser";
            page.Password = "proxypass";
            Assert.True(test.IsAutoRestartTest);

            var saved = WebRequest.DefaultWebProxy;
            try
            {
                Assert.True((bool)module.GetType().GetMethod("ExecutePostEvent").Invoke(module, new[] { module }));

                Assert.True(Settings.UseManualWebProxy);
                Assert.Equal("127.0.0.1", Settings.WebProxyHost);
                Assert.Equal(port, Settings.WebProxyPort);
                Assert.Equal("proxyuser", Settings.WebProxyUsername);
                var target = new Uri("https://cloud.example.test/");
                Assert.Equal(new Uri("http://127.0.0.1:" + port + "/"), WebRequest.DefaultWebProxy.GetProxy(target));
                Assert.Equal("proxyuser", ((NetworkCredential)WebRequest.DefaultWebProxy.Credentials).UserName);

                var next = (IWebProxyPageModel)NewSetupModule();
                Assert.True(next.UserEnabled);
                Assert.Equal("127.0.0.1", next.Address);
                Assert.Equal(port, next.Port);
            }
            finally
            {
                WebRequest.DefaultWebProxy = saved;
                Settings.UseManualWebProxy = false;
            }
        }

        private class WorkerContext : ISetupWizardWorkerContext
        {
            public void ThrowIfCancel() { }

            public void ReportProgress(ProgressObject progress) { }
        }

        // The mobile settings step with no container permission to grant ends the step with success.
        [Fact]
        public void MobileSettingStep_WithoutGrant_ReportsSuccess()
        {
            var module = NewSetupModule();
            ((IMobileSettingModel)module).UserEnabled = false;
            int succeeded = 0;
            module.GetType().GetEvent("Succeed").AddEventHandler(module, (EventHandler)((s, e) => succeeded++));

            var worker = Activator.CreateInstance(module.GetType().GetNestedType("SetupMobileWorker", BindingFlags.NonPublic));
            worker.GetType().GetMethod("Run").Invoke(worker, new object[] { new WorkerContext(), module });

            Assert.Equal(1, succeeded);
        }

        // Closing the settings' mobile tab cancels its container permission check; the check's
        // completion then ends quietly instead of throwing on the UI thread.
        [Fact]
        public void MobileTab_CancelledPermissionCheck_EndsQuietly()
        {
            var assembly = typeof(ISetupWizardView).Assembly;
            var type = assembly.GetType("Zalmevik.Cloud.Mobile.ConfigIosModel", true);
            var model = FormatterServices.GetUninitializedObject(type);
            bool offered = false;
            type.GetField("ShowNeedDelegationInfo").SetValue(model, (EventHandler)((s, e) => offered = true));
            var groups = Activator.CreateInstance(typeof(List<>).MakeGenericType(assembly.GetType("Zalmevik.Cloud.Mobile.Model.EnrollmentGroup", true)));

            type.GetMethod("CheckEnrollmentContainersPermissionsWorkerCompleted", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(model, new object[] { null, new RunWorkerCompletedEventArgs(groups, null, true) });

            Assert.False(offered);
        }
    }
}
