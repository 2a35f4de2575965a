namespace CA.Core.Tests
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.IO;
    using System.Linq;

    using CA.Core.ComComponents;
    using CA.Core.Components;
    using CA.Core.Components.Metadata.Model.ServiceApi;
    using CA.Core.DynamicProxy;
    using CA.Core.Reflection;
    using CA.Core.Tests.Host;

    using Microsoft.Win32;

    using Xunit;

    public class ComponentTests
    {
        private const string Metadata = @"{
            ""id"": ""abc_engine"", ""name"": ""Engine"", ""version"": ""1.2.3"",
            ""commands"": {
                ""install"": { ""executable"": ""install.bat"", ""arguments"": ""/q"" },
                ""uninstall"": { ""executable"": ""uninstall.bat"" },
                ""start"": { ""executable"": ""start.bat"", ""workingDirectory"": ""C:\\bin"" },
                ""stop"": { ""executable"": ""stop.bat"" }
                GETSTATUS
            },
            ""systemReportFiles"": [ { ""directory"": ""logs"", ""regex"": ""/.*\\.log$/i"" } ],
            ""lifecycle"": ""StartOnly""
        }";

        private static readonly string WithStatus = Metadata.Replace("GETSTATUS", @", ""getStatus"": { ""executable"": ""status.bat"" }");

        [Fact]
        public void COMP_1_ParsesAComponentDescription()
        {
            var metadata = TestHost.Resolve<IComponentMetadataParser>().ParseMetadata(WithStatus);

            Assert.Equal("Engine (abc_engine) v1.2.3", metadata.ToString());
            Assert.Equal(ComponentMetadataLifecycle.StartOnly, metadata.Lifecycle);
            Assert.Equal("status.bat", metadata.Commands.GetStatus.Executable);
            Assert.Matches(metadata.SystemReportFiles[0].Regex, "A.LOG");

            var commands = ComponentCommandsConverter.ToComponentCommands(metadata.Commands, "D:\\components");
            Assert.Equal("D:\\components", commands.Install.WorkingDirectory);
            Assert.Equal("C:\\bin", commands.Start.WorkingDirectory);
            Assert.Equal("/q", commands.Install.Arguments);
        }

        [Fact]
        public void ComponentDescriptionWithoutOptionalListsGivesEmptyLists()
        {
            var metadata = TestHost.Resolve<IComponentMetadataParser>().ParseMetadata(WithStatus);

            Assert.Empty(metadata.PreviousIds);
            Assert.Empty(metadata.Requirements);
        }

        [Theory]
        [InlineData("")]
        [InlineData(@", ""getStatus"": { ""arguments"": ""x"" }")]
        public void ComponentDescriptionIsRejected(string getStatusPart)
        {
            Assert.Null(TestHost.Resolve<IComponentMetadataParser>().ParseMetadata(Metadata.Replace("GETSTATUS", getStatusPart)));
        }

        [Fact]
        public void ComponentDescriptionWithNatsStatusNeedsNoStatusCommand()
        {
            var metadata = TestHost.Resolve<IComponentMetadataParser>().ParseMetadata(Metadata.Replace("GETSTATUS", @", ""useNatsStatus"": true"));

            Assert.True(metadata.Commands.UseNatsStatus);
        }

        [Fact]
        public void COMP_2_ListsInstalledComponentFoldersAndPaths()
        {
            var root = Path.Combine(Path.GetTempPath(), "comp2-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "Engine 1.2.3"));
            Directory.CreateDirectory(Path.Combine(root, "Monitor 2.0"));
            File.WriteAllText(Path.Combine(root, "readme.txt"), "x");
            try
            {
                var enumerator = TestHost.Resolve<IInstalledComponentEnumerator>();
                Assert.Equal(new[] { "Engine 1.2.3", "Monitor 2.0" }, enumerator.GetComponentDirectories(root).Select(d => d.Name).OrderBy(n => n));
                Assert.Empty(enumerator.GetComponentDirectories(Path.Combine(root, "missing")));
            }
            finally
            {
                Directory.Delete(root, true);
            }

            var locations = new Locations();
            var paths = TestHost.Resolve<ISharedComponentPaths>();
            var context = new ComponentContext("abc_engine", "Engine", new Version(1, 2, 3));
            Assert.Equal(Path.Combine(locations.ComponentDataPath, "Engine"), paths.GetComponentDataPath(context));
            Assert.Equal(Path.Combine(locations.ComponentInstallationPath, "Engine 1.2.3"), paths.GetComponentInstallationPath(context));
            Assert.Equal(Path.Combine(locations.ComponentInstallationPath, "Engine"), paths.GetComponentInstallationPathUnversioned(context));
        }

        public interface ICalculator
        {
            int Add(int a, int b);
        }

        public interface INamed
        {
            string Name { get; }
        }

        private class Calculator : ICalculator, INamed
        {
            public string Name => "calc";

            public int Add(int a, int b) => a + b;
        }

        [Fact]
        public void COMP_6_ProxiesAnInterfaceThroughAnInterceptor()
        {
            var creator = TestHost.Resolve<IProxyCreator>();
            var calls = new List<string>();

            var proxy = creator.Create<ICalculator>(new Calculator(), invocation =>
            {
                calls.Add(invocation.TargetMethod.Name + ":" + invocation.TargetType.Name);
                invocation.Proceed();
                invocation.ReturnValue = (int)invocation.ReturnValue * 10;
            });

            Assert.Equal(50, proxy.Add(2, 3));
            Assert.Equal(new[] { "Add:Calculator" }, calls);

            var withoutTarget = creator.Create<ICalculator>(invocation => invocation.ReturnValue = invocation.Arguments.Cast<int>().Max());
            Assert.Equal(7, withoutTarget.Add(7, 4));

            var both = creator.Create(typeof(ICalculator), new[] { typeof(INamed) }, new Calculator(), invocation => invocation.Proceed());
            Assert.Equal("calc", ((INamed)both).Name);
        }

        [Fact]
        public void ProxyWithTargetNeedsATarget()
        {
            var creator = TestHost.Resolve<IProxyCreator>();

            Assert.ThrowsAny<Exception>(() => creator.Create(typeof(ICalculator), (object)null, (IInterceptor)null));
        }

        [Fact]
        public void COMP_7_ReadsComClassRegistration()
        {
            Assert.Equal(new Guid("7340F0E4-AEDA-47C6-8971-9DB314030BD7"), TelvonexComClass.H264Decoder.Clsid);

            var clsid = Guid.NewGuid();
            var keyPath = @"CLSID\{" + clsid + "}";
            var comClass = new ComClass(clsid);
            Assert.False(comClass.IsRegistered);
            Assert.Throws<MemberAccessException>(() => comClass.RegistryName);

            using (var key = Registry.ClassesRoot.CreateSubKey(keyPath))
            {
                key.SetValue(null, "Test decoder");
                using (var server = key.CreateSubKey("InprocServer32"))
                {
                    server.SetValue(null, @"C:\decoders\test.dll");
                }
            }

            try
            {
                comClass.RereadRegistration();
                Assert.True(comClass.IsRegistered);
                Assert.Equal("Test decoder", comClass.RegistryName);
                Assert.Equal(@"C:\decoders\test.dll", comClass.FilePath);
            }
            finally
            {
                Registry.ClassesRoot.DeleteSubKeyTree(keyPath);
            }
        }

        [Fact]
        public void ComClassWithoutServerKeyDoesNotCountAsRegistered()
        {
            var clsid = Guid.NewGuid();
            var keyPath = @"CLSID\{" + clsid + "}";
            Registry.ClassesRoot.CreateSubKey(keyPath).Dispose();
            try
            {
                var comClass = new ComClass(clsid);
                Assert.Throws<MemberAccessException>(() => comClass.IsRegistered);
                Assert.Throws<MemberAccessException>(() => comClass.IsRegistered);
            }
            finally
            {
                Registry.ClassesRoot.DeleteSubKeyTree(keyPath);
            }
        }

        [AttributeUsage(AttributeTargets.All, Inherited = true)]
        private class MarkAttribute : Attribute
        {
        }

        private class DerivedMarkAttribute : MarkAttribute
        {
        }

        [Mark]
        private interface IMarked
        {
        }

        [DerivedMark]
        private class Base
        {
        }

        private class Derived : Base, IMarked
        {
        }

        [Fact]
        public void COMP_8_FindsAttributesAndEnumerableTypes()
        {
            Assert.True(typeof(Derived).HasAttribute<MarkAttribute>());
            Assert.False(typeof(Derived).HasAttribute<MarkAttribute>(inherit: false));
            Assert.Equal(2, typeof(Derived).GetAttributes<MarkAttribute>(includeInterfaces: true).Count());

            Assert.True(typeof(Derived).TryGetNonInheritingAttribute<MarkAttribute>(out var found));
            Assert.Equal(typeof(Base), found.definitionType);
            Assert.False(typeof(string).TryGetNonInheritingAttribute<MarkAttribute>(out _));

            Assert.Equal(typeof(int), typeof(List<int>).GetEnumerableUnderlyingType());
            Assert.Equal(typeof(int[]), typeof(int[]).GetEnumerableUnderlyingType());
            Assert.Equal(0, typeof(int).GetDefaultValue());
            Assert.Null(typeof(int?).GetDefaultValue());

            // Reflect matches the exact attribute type only, on the type or its interfaces.
            Assert.True(Reflect.HasAttribute(typeof(Derived), typeof(MarkAttribute)));
            Assert.False(Reflect.HasAttribute(typeof(Base), typeof(MarkAttribute)));
        }

        [Theory]
        [InlineData(new[] { "a", "b" }, true)]
        [InlineData(new[] { "a", "a" }, false)]
        [InlineData(new[] { "a", null }, false)]
        [InlineData(new string[0], false)]
        public void ServiceApiPermissionsAreValidated(string[] publish, bool valid)
        {
            var permissions = new RequiredPermissions(publish, null);

            Assert.Equal(valid, Validator.TryValidateObject(permissions, new ValidationContext(permissions), new List<ValidationResult>(), true));
        }
    }
}
