using System;
using System.Collections.Generic;
using System.Reflection;
using Xunit;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Auth.Center;

namespace Security.Tests.DirectAuthorizeUI
{
    /// <summary>
    /// The Authorization Center's (041) right and criterion models, which its property pages
    /// show. The main dialog itself needs the agent pipe and the Windows token groups, so the
    /// display records the agent sends (038) are given here.
    /// </summary>
    public class AuthorizationCenterTests
    {
        private static readonly Assembly s_center = typeof(AuthorizationCenterDialog).Assembly;

        private static object Create(string type, string method, params object[] args)
        {
            var model = Activator.CreateInstance(s_center.GetType("Zalmevik.DirectAuthorize.Auth.Center." + type), true);
            model.GetType().GetMethod(method).Invoke(model, args);
            return model;
        }

        private static object Get(object model, string property)
        {
            return model.GetType().GetProperty(property).GetValue(model);
        }

        [Theory]
        [InlineData(ElevatedAccountType.Self, null, null, "Self", false, false)]
        [InlineData(ElevatedAccountType.Self, new[] { "BUILTIN\\Administrators" }, null, "Self with additional group", true, false)]
        [InlineData(ElevatedAccountType.Self, new[] { "G1", "G2" }, null, "Self with additional groups", false, true)]
        [InlineData(ElevatedAccountType.ServiceAccount, null, "svc-backup", "svc-backup", false, false)]
        public void ARightShowsWhoItRunsAs(ElevatedAccountType account, string[] groups, string serviceAccount, string runAs, bool oneGroup, bool severalGroups)
        {
            var right = new RoleDefinitionRightDisplayInfo
            {
                RightReference = "backup",
                RightType = RightType.Application,
                AccountType = account,
                AdditionalGroups = groups,
                ServiceAccount = serviceAccount,
                AuthRequired = AuthenticationType.Mfa
            };
            var model = Create("RightModel", "InitializeData", right, new List<RightDefinitionCriteriaDisplayInfo>());

            Assert.Equal(runAs, Get(model, "RunAsUser"));
            Assert.Equal(oneGroup, Get(model, "ShowRunAsGroup"));
            Assert.Equal(severalGroups, Get(model, "ShowRunAsGroups"));
            Assert.Equal("Application", Get(model, "RightType"));
            Assert.Equal(ConsoleWriter.GetAuthType(AuthenticationType.Mfa), Get(model, "Authentication"));
            Assert.Equal(false, Get(model, "HasCriteria"));
        }

        [Fact]
        public void ACriterionShowsOnlyTheFilePropertiesItMatches()
        {
            var criteria = new RightDefinitionCriteriaDisplayInfo
            {
                FileType = FileType.Msi,
                ShowFile = true,
                FileName = "setup.msi",
                ShowPublisher = true,
                Publisher = "Contoso",
                PublisherMatchType = MatchType.ContainsCaseSensitive
            };
            var model = Create("CriteriaModel", "InitializeData", criteria);
            var item = model.GetType().GetProperty("Item");

            Assert.Equal("<No description>", Get(model, "Description"));
            Assert.Equal("MSI", Get(model, "FileType"));
            Assert.Equal("setup.msi", item.GetValue(model, new object[] { "File" }));
            Assert.Equal("Standard system path", item.GetValue(model, new object[] { "Paths" }));
            Assert.Equal("contains 'Contoso' (case-sensitive)", item.GetValue(model, new object[] { "Publisher" }));
            Assert.Null(item.GetValue(model, new object[] { "CompanyName" }));
            Assert.Null(item.GetValue(model, new object[] { "Arguments" }));
        }
    }
}
