// Stand-in for the Windows API Code Pack's shell library, which NuGet does not serve here. It gives
// a file's Subject and Author from a Windows Installer package's summary information, read with
// the libmsi-backed Database stand-in, where Windows reads the shell's property store.
using System;
using Microsoft.Deployment.WindowsInstaller;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellFile : IDisposable
    {
        private ShellFile(string path)
        {
            Properties = new ShellProperties(path);
        }

        public static ShellFile FromFilePath(string path)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            return new ShellFile(path);
        }

        public ShellProperties Properties { get; }

        // The values are read when the file is opened, so nothing stays open.
        public void Dispose()
        {
        }
    }

    public class ShellProperties
    {
        internal ShellProperties(string path)
        {
            string subject = null;
            string author = null;
            try
            {
                using (var database = new Database(path, DatabaseOpenMode.ReadOnly))
                {
                    subject = database.SummaryInfo.Subject;
                    author = database.SummaryInfo.Author;
                }
            }
            catch (System.IO.IOException)
            {
                // A file that is no package has no summary values.
            }
            System = new SystemProperties(subject, author);
        }

        public SystemProperties System { get; }
    }

    public class SystemProperties
    {
        internal SystemProperties(string subject, string author)
        {
            Subject = new ShellProperty<string>(subject);
            Author = new ShellProperty<string>(author);
        }

        public ShellProperty<string> Subject { get; }

        public ShellProperty<string> Author { get; }
    }

    public class ShellProperty<T>
    {
        internal ShellProperty(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
