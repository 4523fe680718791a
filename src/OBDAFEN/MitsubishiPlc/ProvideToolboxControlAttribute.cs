/*
 * Registers a control assembly with the Visual Studio toolbox by writing a registry key named
 * after the decorated component's assembly, and removes that key again on unregistration. Allowed
 * once per class, it keeps the display name and WPF flag given to its constructor and writes them
 * when the registration context calls Register.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;

namespace OBDAFEN.MitsubishiPlc
{
    /// <summary>
    /// Toolbox
    /// </summary>
    [ComVisible(false)]
#pragma warning disable CS0618 // 型またはメンバーが古い形式です
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
#pragma warning restore CS0618 // 型またはメンバーが古い形式です
    public sealed class ProvideToolboxControlAttribute : RegistrationAttribute
    {
        private readonly string _name;
        private readonly bool _areWPFControls;

        /// <summary>
        /// Toolbox
        /// </summary>
        /// <param name="name"></param>
        /// <param name="areWPFControls"></param>
        public ProvideToolboxControlAttribute(string name, bool areWPFControls)
        {
            // The name is required because Register writes it as the key's default value.
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            _name = name;
            _areWPFControls = areWPFControls;
        }

        /// <summary>
        /// Toolbox
        /// </summary>
        /// <param name="context"></param>
        public override void Register(RegistrationContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // The key path is ToolboxControls\ plus the assembly's full name, formatted with the
            // invariant culture so it does not vary by locale; the using block disposes the key
            // after the writes.
            using (var key = context.CreateKey(string.Format(CultureInfo.InvariantCulture, "ToolboxControls\\{0}", context.ComponentType.Assembly.FullName)))
            {
                key.SetValue(string.Empty, this._name);
                key.SetValue("Codebase", context.CodeBase);
                // WPFControl is written only when the flag is set; otherwise no such value is
                // added.
                if (this._areWPFControls)
                {
                    key.SetValue("WPFControl", "1");
                }
            }
        }

        /// <summary>
        /// Toolbox
        /// </summary>
        /// <param name="context"></param>
        public override void Unregister(RegistrationContext context)
        {
            // Unlike Register, a null context is ignored instead of throwing.
            if (context == null)
            {
                return;
            }

            // Removes the same key path that Register built.
            context.RemoveKey(string.Format(CultureInfo.InvariantCulture, "ToolboxControls\\{0}", context.ComponentType.Assembly.FullName));
        }
    }
}
