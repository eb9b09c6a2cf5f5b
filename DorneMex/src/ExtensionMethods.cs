/*
 * Extension helpers. They provide list and array searches that scan by index with a predicate, an
 * in-place list filter, an insert placed before an existing element, and a stream loader that
 * rewinds what it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;
using Microsoft.Xna.Framework.Content;

namespace DorneMex
{
    public static class CollectionHelp
    {
        public static void RemoveAll<T>(this List<T> list, Predicate<T> match)
        {
            // The index advances only when nothing was removed, because RemoveAt shifts later
            // elements down. For [a, b] with both matching, a goes at 0, then b sits at 0 and is
            // tested again.
            int i = 0;
            while (i < list.Count)
            {
                if (match(list[i]))
                    list.RemoveAt(i);
                else
                    i++;
            }
        }

        public static int FindIndex<T>(this T[] arr, Predicate<T> match)
        {
            for (int i = 0; i < arr.Length; i++)
            {
                if (match(arr[i]))
                    return i;
            }
            return -1;
        }

        public static int FindIndex<T>(this List<T> lst, Predicate<T> match)
        {
            for (int i = 0; i < lst.Count(); i++)
            {
                if (match(lst[i]))
                    return i;
            }
            return -1;
        }

        public static void InsertBefore<T>(this List<T> lst, T before, T newObject)
            where T : class
        {
            // Because T is a class, == compares references. The before element must be in the
            // list, or the index is -1 and Insert throws.
            lst.Insert(FindIndex(lst, el => el == before), newObject);
        }
    }

    public static class ContentHelp
    {
        public static Stream LoadStream(this ContentManager content, string name)
        {
            Stream s = content.Load<Stream>(name);
            // Rewinds so that reading starts at the beginning, even if the content manager returns
            // a cached stream that was read before.
            s.Position = 0;
            return s;
        }
    }
}
