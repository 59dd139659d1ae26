/*
 * Pairs two values of one type, and the constructor throws NullReferenceException if either one is
 * null.
 */
using System;

public class Connection<T>
{
    public T target1;
    public T target2;

    public Connection(T target1, T target2)
    {
        if (target1 == null || target2 == null)
            throw new NullReferenceException();

        this.target1 = target1;
        this.target2 = target2;
    }
}
