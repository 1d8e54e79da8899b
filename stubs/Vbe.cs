// Stand-in for the VBA editor's object model (Microsoft.Vbe.Interop): no registry serves it and Excel
// can't run here. Each code module keeps its lines, so a run can read back the VBA the add-in wrote.
namespace Microsoft.Vbe.Interop
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    public enum vbext_ProcKind { vbext_pk_Proc = 0 }

    public class VBProject
    {
        public VBComponents VBComponents { get; } = new VBComponents();
    }

    public class VBComponents : List<VBComponent> { }

    public class VBComponent
    {
        public string Name { get; set; }
        public CodeModule CodeModule { get; } = new CodeModule();
    }

    public class CodeModule
    {
        public List<string> Text { get; } = new List<string>();
        static readonly Regex procStart = new Regex(@"^\s*(?:(?:Public|Private|Friend)\s+)?(?:Static\s+)?(?:Sub|Function|Property\s+(?:Get|Let|Set))\s+(\w+)", RegexOptions.IgnoreCase);
        static readonly Regex procEnd = new Regex(@"^\s*End\s+(?:Sub|Function|Property)\b", RegexOptions.IgnoreCase);

        public int CountOfLines => Text.Count;
        public CodeModule Lines => this;
        public string this[int startLine, int count] => string.Join("\r\n", Text.Skip(startLine - 1).Take(count));

        // The procedure that holds the line; lines outside every procedure belong to none.
        public string get_ProcOfLine(int line, out vbext_ProcKind procKind)
        {
            procKind = vbext_ProcKind.vbext_pk_Proc;
            string current = "";
            for (int i = 0; i < line && i < Text.Count; i++)
            {
                var start = procStart.Match(Text[i]);
                if (start.Success) current = start.Groups[1].Value;
                else if (procEnd.IsMatch(Text[i]) && i < line - 1) current = "";
            }
            return current;
        }

        public void DeleteLines(int startLine, int count) => Text.RemoveRange(startLine - 1, count);

        // The text goes in before the first procedure, or at the end of a module that has none.
        public void AddFromString(string code)
        {
            var lines = code.Replace("\r\n", "\n").TrimEnd('\n').Split('\n');
            int first = Text.FindIndex(l => procStart.IsMatch(l));
            Text.InsertRange(first < 0 ? Text.Count : first, lines);
        }
    }
}
