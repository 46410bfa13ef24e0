using System;

namespace NSMsgCodec
{
    //!=======================================================================
    //! The instance numbers of the protocol, one type for each kind of message.
    //! A service defines its own values and casts them to and from these types.
    //!=======================================================================
    public enum MsgEvent { }
    public enum MsgInteger { }
    public enum MsgIntegerArray { }
    public enum MsgString { }
    public enum MsgStringArray { }
    public enum MsgByteArray { }
    public enum MsgUnsolicitedEvent { }
}
