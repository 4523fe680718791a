/*
 * Tests ProvideToolboxControlAttribute on vmMelsecClient against a RegistrationContext that stands
 * in for Visual Studio and records what it is given. CreateKey gives each key a new dictionary,
 * and the key it returns writes SetValue calls into that same dictionary. RemoveKey only logs key
 * names, so Register and Unregister can be checked afterwards. Both tests expect the key under
 * ToolboxControls named after the assembly's full name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.VisualStudio.Shell;
using Xunit;

namespace OBDAFEN.MitsubishiPlc.Tests
{
    public class ToolboxAttributeTests
    {
        /// <summary>
        /// Plays Visual Studio's part: records the keys and values written and removed.
        /// </summary>
        private sealed class Context : RegistrationAttribute.RegistrationContext
        {
            /// <summary>
            /// Maps each created key name to the values set on it.
            /// </summary>
            public readonly Dictionary<string, Dictionary<string, object>> Written = new Dictionary<string, Dictionary<string, object>>();
            /// <summary>
            /// Names passed to RemoveKey, in call order.
            /// </summary>
            public readonly List<string> Removed = new List<string>();

            /// <summary>
            /// Holds the same dictionary that Written keeps, so its writes show up there.
            /// </summary>
            private sealed class RecordingKey : RegistrationAttribute.Key
            {
                private readonly Dictionary<string, object> _values;

                public RecordingKey(Dictionary<string, object> values)
                {
                    _values = values;
                }

                public override void Close()
                {
                }

                /// <summary>
                /// A subkey request throws, so a passing test also shows the attribute sets values
                /// only on the key it creates.
                /// </summary>
                public override RegistrationAttribute.Key CreateSubkey(string name)
                {
                    throw new NotSupportedException();
                }

                public override void SetValue(string valueName, object value)
                {
                    _values[valueName] = value;
                }
            }

            public override RegistrationAttribute.Key CreateKey(string name)
            {
                // A second CreateKey with the same name replaces the earlier values with an empty
                // set.
                Written[name] = new Dictionary<string, object>();
                return new RecordingKey(Written[name]);
            }

            public override void RemoveKey(string name)
            {
                Removed.Add(name);
            }

            public override string EscapePath(string str) { return str; }
            public override void RemoveKeyIfEmpty(string name) { }
            public override void RemoveValue(string keyname, string valuename) { }
            /// <summary>
            /// The fixed code base is what the Codebase value is checked against.
            /// </summary>
            public override string CodeBase { get { return "file:///OBDAFEN.MitsubishiPlc.dll"; } }
            public override string ComponentPath { get { return ""; } }
            /// <summary>
            /// The component type decides the assembly name in the expected key, even for the
            /// attribute built directly in the second test.
            /// </summary>
            public override Type ComponentType { get { return typeof(vmMelsecClient); } }
            public override string InprocServerPath { get { return ""; } }
            public override TextWriter Log { get { return TextWriter.Null; } }
            public override RegistrationMethod RegistrationMethod { get { return RegistrationMethod.CodeBase; } }
            public override string RootFolder { get { return ""; } }
        }

        /// <summary>
        /// The key the attribute is expected to create and remove: the ToolboxControls folder plus
        /// the assembly's full name.
        /// </summary>
        private static readonly string Key = "ToolboxControls\\" + typeof(vmMelsecClient).Assembly.FullName;

        [Fact]
        public void RegisterWritesTheAssemblyKeyAndUnregisterRemovesIt()
        {
            // Reads the attribute actually placed on vmMelsecClient, not a new instance.
            var attribute = typeof(vmMelsecClient).GetCustomAttribute<ProvideToolboxControlAttribute>();
            var context = new Context();
            attribute.Register(context);
            // The empty value name is the key's default value, and it holds the toolbox tab name.
            Assert.Equal("OBDAFEN Controls", context.Written[Key][""]);
            Assert.Equal(context.CodeBase, context.Written[Key]["Codebase"]);
            // Without the WPF flag, no WPFControl value is written at all.
            Assert.False(context.Written[Key].ContainsKey("WPFControl"));

            attribute.Unregister(context);
            Assert.Equal(new[] { Key }, context.Removed);
        }

        [Fact]
        public void WpfControlsAreMarkedAndNullContextIsRefusedOnlyByRegister()
        {
            // The second argument marks the control as WPF.
            var attribute = new ProvideToolboxControlAttribute("WPF", true);
            var context = new Context();
            attribute.Register(context);
            // The flag is stored as the string "1".
            Assert.Equal("1", context.Written[Key]["WPFControl"]);

            Assert.Throws<ArgumentNullException>(() => attribute.Register(null));
            // Unregister with a null context returns without throwing.
            attribute.Unregister(null);
        }
    }
}
