// Stand-in for the InstallManager library, which NuGet does not serve here: the Windows Installer
// progress message that MsiProgressHelper reads (INSTALLMESSAGE_PROGRESS fields 1 and 2).
namespace InstallManager.Msi
{
    /// <summary>
    /// Field 1 of a progress message: 0 resets the progress with a new total, 1 gives action
    /// info, 2 reports ticks, 3 adds to the expected total.
    /// </summary>
    public enum MsiProgressMessageType
    {
        USER_TYPE0 = 0,
        USER_TYPE1 = 1,
        USER_TYPE2 = 2,
        USER_TYPE3 = 3
    }

    public class MsiProgressMessage
    {
        public MsiProgressMessage(MsiProgressMessageType? progressMessageType, int? value)
        {
            ProgressMessageType = progressMessageType;
            Value = value;
        }

        public MsiProgressMessageType? ProgressMessageType { get; }

        public int? Value { get; }
    }
}
