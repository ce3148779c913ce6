using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// Windows Forms under Mono is not thread-safe (the file dialogs of MVMainForm share static state).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MVc2.Tests
{
    /// <summary>
    /// Reaches the private controls and handlers of the forms, as a user reaches them on screen.
    /// </summary>
    internal static class Ui
    {
        private const BindingFlags ALL = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

        private static FieldInfo field(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, ALL);
                if (f != null) return f;
            }
            throw new MissingFieldException(name);
        }

        public static T get<T>(object o, string name)
        {
            return (T)field(o, name).GetValue(o);
        }

        public static void set(object o, string name, object value)
        {
            field(o, name).SetValue(o, value);
        }

        public static object call(object o, string name, params object[] args)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, ALL);
                if (m != null) return m.Invoke(o, args);
            }
            throw new MissingMethodException(name);
        }

        /// <summary>
        /// Fills text boxes: pairs of field name and text.
        /// </summary>
        public static void type(object form, params string[] fieldsAndTexts)
        {
            for (int i = 0; i < fieldsAndTexts.Length; i += 2) get<Control>(form, fieldsAndTexts[i]).Text = fieldsAndTexts[i + 1];
        }

        /// <summary>
        /// The result the dialog closes with.
        /// </summary>
        public static DialogResult close(Form form)
        {
            call(form, "MVDialogForm_FormClosing", null, null);
            return form.DialogResult;
        }
    }
}
