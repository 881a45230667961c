/*
 * Creates T on the first GetInstance call and returns that same object afterwards, keeping one per
 * T.
 */
using System;

namespace Zenvitor.ZalveTec
{
    public class SingletonBase<T> where T : new()
    {
        static T instance;
        public static T GetInstance()
        {
            if (instance == null)
                instance = Activator.CreateInstance<T>();
            return instance;
        }
    }
}
