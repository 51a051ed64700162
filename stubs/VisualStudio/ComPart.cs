// Stand-in for Visual Studio's automation object model (EnvDTE). Each piece of it is a plain class
// here holding only the members the parts call; the caller gets the piece's Com face, a transparent
// proxy that casts to the EnvDTE interfaces the piece plays and hands each call to the piece's public
// member of that name (a property through its get_/set_ accessor). A member the piece lacks fails
// with NotImplementedException naming it.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace ObroVik.Stubs.VisualStudio
{
    public abstract class ComPart
    {
        private readonly Type[] plays;
        private object com;

        protected ComPart(params Type[] plays)
        {
            this.plays = plays;
        }

        /// <summary>This piece as Visual Studio hands it out: an object of the interfaces it plays.</summary>
        public object Com
        {
            get { return com ?? (com = new Face(this).GetTransparentProxy()); }
        }

        private sealed class Face : RealProxy, IRemotingTypeInfo
        {
            private readonly ComPart part;

            internal Face(ComPart part) : base(part.plays[0])
            {
                this.part = part;
            }

            public string TypeName
            {
                get { return part.plays[0].FullName; }
                set { }
            }

            public bool CanCastTo(Type type, object o)
            {
                return part.plays.Any(type.IsAssignableFrom);
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                MethodInfo method = part.GetType().GetMethods()
                    .FirstOrDefault(m => m.Name == call.MethodName && m.GetParameters().Length == call.ArgCount);
                if (method == null)
                    return new ReturnMessage(new NotImplementedException("The stand-in Visual Studio has no "
                        + call.MethodBase.DeclaringType.FullName + "." + call.MethodName + "."), call);
                try
                {
                    object result = method.Invoke(part, call.Args);
                    ComPart piece = result as ComPart;
                    return new ReturnMessage(piece != null ? piece.Com : result, null, 0, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException e)
                {
                    return new ReturnMessage(e.InnerException, call);
                }
            }
        }
    }
}
