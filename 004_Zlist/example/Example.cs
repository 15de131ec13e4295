using System;

namespace Zlist
{
    /// <summary>
    /// Shows RegHelper on the local machine hive: the first-run check, the tree, one value written
    /// and read back, and a value never written.
    /// </summary>
    static class Example
    {
        static void Main()
        {
            Console.WriteLine("FirstTime: " + RegHelper.FirstTime());
            Console.WriteLine("CreateRegistryTree: " + RegHelper.CreateRegistryTree());
            Console.WriteLine("FirstTime: " + RegHelper.FirstTime());
            Console.WriteLine("PutRegistryValue(LastList, Groceries): " + RegHelper.PutRegistryValue("LastList", "Groceries"));
            Console.WriteLine("GetRegValues(LastList): " + RegHelper.GetRegValues("LastList"));
            Console.WriteLine("GetRegValues(NeverSet): " + RegHelper.GetRegValues("NeverSet"));
        }
    }
}
