/*
 * Event arguments that carry one untyped payload, null by default. For example, DownCounting
 * passes the remaining seconds.
 */
using System;

public class SimpleEventArgs : EventArgs
{
    public object data;

    public SimpleEventArgs( object obj = null )
    {
        data = obj;
    }
}// SimpleEventArgs
