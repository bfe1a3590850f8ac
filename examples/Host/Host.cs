// Stands in for the development studio that loads SeldaNex: it creates the service and, for each
// line of standard input ("Method<TAB>arg<TAB>arg..."), calls the public method of that name that
// takes that many parameters and prints what it returns.
using System;
using System.Linq;
using System.Reflection;

class Host
{
    static void Main()
    {
        SeldaNex.SeldaNex service = new SeldaNex.SeldaNex();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] parts = line.Split('\t');
            MethodInfo method = typeof(SeldaNex.SeldaNex).GetMethods()
                .FirstOrDefault(m => m.Name == parts[0] && m.GetParameters().Length == parts.Length - 1);
            if (method == null)
            {
                Console.WriteLine("no public method " + parts[0] + " with " + (parts.Length - 1) + " parameters");
                continue;
            }
            object[] args = method.GetParameters()
                .Select((p, i) => Convert.ChangeType(parts[i + 1], p.ParameterType)).ToArray();
            Console.WriteLine(method.Invoke(service, args));
        }
    }
}
