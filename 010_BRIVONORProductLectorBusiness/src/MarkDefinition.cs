/*
 * Pairs a mark name with its definition lines; the constructor keeps the given list itself, not a
 * copy.
 */
using System;
using System.Collections.Generic;

namespace BRIVONOR.Product.Lector.Business
{
    public class MarkDefinition
    {
        public string Name;
        public List<String> Definition;

        public MarkDefinition(string name, List<string> definitions)
        {
            this.Name = name;
            this.Definition = definitions;
        }
    }
}
