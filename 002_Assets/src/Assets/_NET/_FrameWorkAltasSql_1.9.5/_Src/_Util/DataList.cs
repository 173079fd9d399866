/*
 * Wraps a list that rejects duplicates. Add and Delete report whether the list changed, testing
 * membership with List.Contains and so with the element type's Equals.
 */
using System.Collections.Generic;

public class DataList <T>
{
    public List <T> list = new List <T>();

    public DataList()
    {

    }

    public bool Add(T data)
    {
        if (!list.Contains(data))
        {
            list.Add(data);
            return true;
        }
        return false;
    }

    public bool Delete(T data)
    {
        if (list.Contains(data))
        {
            list.Remove(data);
            return true;
        }
        return false;
    }

    public void Clear()
    {
        list.Clear();
    }
}
