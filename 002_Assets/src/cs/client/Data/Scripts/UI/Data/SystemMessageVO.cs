/*
 * Plain data classes for system messages: one message's fields, and a wrapper holding a list of
 * them in msg.
 */
using System.Collections.Generic;

public class SystemMessageVO
{
    public int id;
    public int read;
    public string title;
    public string body;
    public string type;
    public string link;
    public int important;
    public int priorit;
    public string targetType;
    public string targetDetail;
    public int leftTime;     
}

public class SystemMsgListVO
{
    public List<SystemMessageVO> msg = new List<SystemMessageVO>();
}
