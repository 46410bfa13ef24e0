using System;

namespace NSMsgCodec
{
    //!=======================================================================
    //! The handler a client hands to MsgCodec.ServiceCommand.Parser: it is given
    //! the service's unsolicited events and the values its GET responses return.
    //! Each member returns the status of the handling: 0 on success, else an error.
    //!=======================================================================
    public interface IServiceCommandParser
    {
        int UnsolicitedEvent(MsgUnsolicitedEvent instance);
        int ReturnedGetInteger(MsgInteger instance, int value);
        int ReturnedGetIntegerArray(MsgIntegerArray instance, int[] value);
        int ReturnedGetString(MsgString instance, string str);
        int ReturnedGetStringArray(MsgStringArray instance, string[] str);
        int ReturnedGetByteArray(MsgByteArray instance, byte[] byteArray);
    }
}
