using System;

/// <summary>
/// Data to use while a flag is on.
/// </summary>
[Serializable]
public class FlagDataCouple<T>
{
    public Flag flag;
    public T data;
}
