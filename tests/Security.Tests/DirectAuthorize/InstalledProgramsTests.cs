using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Xunit;
using Zalmevik.DirectAuthorize.Wrapper.Install.Common;

namespace Security.Tests.DirectAuthorize
{
    /// <summary>
    /// Installed programs (053): the Uninstall-key entries that the shell's Programs and Features
    /// list also shows, under the shell's visibility rules. The shell folder and the MUI registry
    /// reads are Windows calls, so both sources are given here through the part's own interfaces.
    /// </summary>
    public class InstalledProgramsTests
    {
        private class ShellProgram : IShellProgram
        {
            public string Name { get; set; }
            public string Publisher { get; set; }
            public string Version { get; set; }
            public bool IsNameOnly { get; set; }
        }

        private class Shell : IEnumShellPrograms
        {
            public List<IShellProgram> Programs = new List<IShellProgram>();
            public IEnumerable<IShellProgram> GetPrograms() { return Programs; }
        }

        private class UninstallEntry : IRegistryProgram
        {
            public string Id { get; set; }
            public int? SystemComponent { get; set; }
            public int? WindowsInstaller { get; set; }
            public string DisplayName { get; set; }
            public string Publisher { get; set; }
            public string InstallDate { get; set; }
            public int? EstimatedSize { get; set; }
            public string DisplayVersion { get; set; }
            public string HelpLink { get; set; }
            public string URLInfoAbout { get; set; }
            public string URLUpdateInfo { get; set; }
            public int? NoRemove { get; set; }
            public int? NoModify { get; set; }
            public int? NoRepair { get; set; }
            public string UninstallString { get; set; }
            public string ModifyPath { get; set; }
            public string IconPath { get; set; }
            public RegistryHive RegHive { get; set; }
            public RegistryView RegView { get; set; }
        }

        private class Uninstall : IEnumRegistryPrograms
        {
            public List<IRegistryProgram> Entries = new List<IRegistryProgram>();
            public IEnumerable<IRegistryProgram> GetPrograms() { return Entries; }
        }

        [Fact]
        public void ListsTheUninstallEntriesTheShellShows()
        {
            var shell = new Shell();
            shell.Programs.Add(new ShellProgram { Name = "Editor", Publisher = "Contoso", Version = "2.1" });
            var registry = new Uninstall();
            registry.Entries.Add(new UninstallEntry
            {
                Id = "{EDITOR}", DisplayName = "Editor", Publisher = "Contoso", DisplayVersion = "2.1", WindowsInstaller = 1,
                InstallDate = "20240131", EstimatedSize = 1234, NoModify = 1
            });
            registry.Entries.Add(new UninstallEntry { Id = "Other", DisplayName = "Other", Publisher = "Contoso", DisplayVersion = "1.0", UninstallString = "x.exe /u" });

            var program = InstalledProgram.GetInstalledPrograms(shell, registry).Single();

            Assert.Equal("{EDITOR}", program.Id);
            Assert.Equal("Editor", program.Name);
            Assert.True(program.IsWindowsInstaller);
            Assert.Equal(new DateTime(2024, 1, 31), program.InstallDate);
            Assert.True(program.SupportRepair);
            Assert.False(program.SupportChange);
        }

        [Fact]
        public void HiddenAndRepeatedEntriesAreLeftOut()
        {
            var shell = new Shell();
            shell.Programs.Add(new ShellProgram { Name = "Tool", IsNameOnly = true });
            var registry = new Uninstall();
            // a system component, an entry that cannot be uninstalled, and the same Id from another view
            registry.Entries.Add(new UninstallEntry { Id = "sys", DisplayName = "Tool", SystemComponent = 1, UninstallString = "u.exe" });
            registry.Entries.Add(new UninstallEntry { Id = "bare", DisplayName = "Tool" });
            registry.Entries.Add(new UninstallEntry { Id = "tool", DisplayName = "Tool", UninstallString = "u.exe", RegView = RegistryView.Registry64 });
            registry.Entries.Add(new UninstallEntry { Id = "TOOL", DisplayName = "Tool", UninstallString = "u32.exe", RegView = RegistryView.Registry32 });

            var programs = InstalledProgram.GetInstalledPrograms(shell, registry).ToList();

            Assert.Single(programs);
            Assert.Equal("tool", programs[0].Id);
            Assert.Equal(RegistryView.Registry64, programs[0].RegView);
        }
    }
}
