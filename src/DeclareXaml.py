"""Run by the build off Windows, where there is no XAML compiler. For each .xaml beside it, it writes
what the XAML compiler would declare: a field of its element's type for each x:Name, and an
InitializeComponent that wires each event attribute to its handler, so that the C# compiler fails on a
misspelled name or a handler of the wrong signature. It builds no element tree: nothing of it runs."""
import glob, os, sys
import xml.etree.ElementTree as ET

X = "{http://schemas.microsoft.com/winfx/2006/xaml}"
EVENTS = {"Click", "TextChanged", "SelectionChanged", "ValueChanged", "Checked", "Unchecked", "Toggled",
          "Loaded", "Unloaded", "Tapped", "KeyDown", "KeyUp", "GotFocus", "LostFocus"}

lines = ["// Written by DeclareXaml.py from the .xaml pages.", "#pragma warning disable 0169, 0649",
         "using Windows.UI.Xaml;", "using Windows.UI.Xaml.Controls;", "using Windows.UI.Xaml.Controls.Primitives;"]
for path in sorted(glob.glob(os.path.join(os.path.dirname(os.path.abspath(__file__)), "*.xaml"))):
    root = ET.parse(path).getroot()
    namespace, _, name = root.get(X + "Class").rpartition(".")
    fields, wiring = [], []
    for number, element in enumerate(root.iter()):
        kind = element.tag.split("}")[-1]
        if "." in kind:  # a property element, such as Grid.RowDefinitions
            continue
        events = [(event, handler) for event, handler in element.attrib.items() if event in EVENTS]
        target = "this" if element is root else element.get(X + "Name")
        if target is None and events:
            target = "element%d" % number
        if target not in (None, "this"):
            fields.append("        private %s %s;" % (kind, target))
        wiring += ["            %s.%s += %s;" % (target, event, handler) for event, handler in events]
    lines += ["namespace " + namespace, "{", "    partial class " + name, "    {", *fields,
              "        public void InitializeComponent()", "        {", *wiring, "        }", "    }", "}"]

text = "\n".join(lines) + "\n"
if not os.path.exists(sys.argv[1]) or open(sys.argv[1]).read() != text:
    with open(sys.argv[1], "w") as out:
        out.write(text)
