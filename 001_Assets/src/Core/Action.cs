/*
 * Declares callback delegates for zero, one or two arguments and a value-returning function;
 * inside ZENLANIX they take precedence over System.Action.
 */
namespace ZENLANIX
{
    public delegate void Action();
    public delegate void Action<T>(T arg);
    public delegate void Action<T1, T2>(T1 arg1, T2 arg2);
    public delegate T Function<T>();
}
