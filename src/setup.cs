/// <summary>
/// Eight zero-terminated port names of 16 bytes each, filled by EnumDevicePorts.
/// </summary>
internal unsafe struct ALL_PORT
{
    /// <summary>
    /// Name i starts at byte i * 16, so the third name (i = 2) starts at byte 32.
    /// </summary>
    public fixed sbyte name[8 * 16];
}

namespace fppstatus
{
    public unsafe partial class FPPStatus
    {
        /// <summary>
        /// Its length of nine bytes sets the size of every transfer in both directions, including
        /// the reply read.
        /// </summary>
        static readonly byte[] RefreshRequest = System.Text.Encoding.ASCII.GetBytes("REFRESH\r\n");

        bool SetUp(bool refresh)
        {
            // Cleared first so that the loop runs, and a search that opens no device returns
            // false.
            status.status_valid = false;
            ALL_PORT* ports = (ALL_PORT*)Module.GlobalAlloc(0x40 /* GPTR: fixed, zeroed */, (uint)sizeof(ALL_PORT));
            int count = Module.EnumDevicePorts(ports);
            // Stops at the first port that gave a valid status.
            for (int i = 0; i < count && !status.status_valid; i++)
            {
                void* device;
                if (Module.OpenDevice(&device, ports->name + i * 16) == 0)
                    continue;
                fixed (Status* p = &status)
                    if ((!refresh || AskRefresh(device)) && Module.GetDeviceStatus(device, p) != 0)
                        p->status_valid = false;
                Module.CloseDevice(device);
            }
            Module.GlobalFree(ports);
            return status.status_valid;
        }

        /// <summary>
        /// Sends the refresh request, gives the printer time to measure, then reads its answer.
        /// </summary>
        static bool AskRefresh(void* device)
        {
            // The reply's content is never examined; only whether all nine bytes could be read
            // counts.
            byte[] answer = new byte[RefreshRequest.Length];
            fixed (byte* request = RefreshRequest, reply = answer)
            {
                if (!Transfer(device, request, true))
                    return false;
                Module.Sleep(100);
                return Transfer(device, reply, false);
            }
        }

        static bool Transfer(void* device, byte* buffer, bool write)
        {
            // Resumes at buffer + done until every byte has moved, for example 4 and then 5 bytes;
            // a failed call or zero progress returns false, so it never spins.
            uint size = (uint)RefreshRequest.Length, done = 0, moved = 0;
            for (; done < size; done += moved)
                if ((write ? Module.WriteDevice(device, buffer + done, size - done, &moved) : Module.ReadDevice(device, buffer + done, size - done, &moved)) == 0 || moved == 0)
                    return false;
            return true;
        }
    }
}
