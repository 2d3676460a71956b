/*
 * Callback both transports raise with the bytes they just read, plus sender and event args.
 */
using System;

namespace ValleZa.Communication
{
    public delegate void DataReceivedEventHandler(object sender, EventArgs e, byte[] data);
}
