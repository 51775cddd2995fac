// Stand-in for EasyButtons: the inspector button attribute (the editor is not part of the stand-in).
using System;

namespace EasyButtons
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonAttribute : Attribute { }
}
