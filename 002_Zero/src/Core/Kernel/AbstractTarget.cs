/*
 * Describes an injection target built around a reflected member or parameter, linked to a parent
 * target and to its declaring class. The constructor reads the member's attributes into the
 * MetaData name and tags. Subclasses supply the type, the ToString text and cloning.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text;

namespace Zero.Core.Kernel {
    
    public abstract class AbstractTarget:MetaData,ITarget {
        protected ICustomAttributeProvider Member;
        
        /// <summary>
        /// Leaves Member, Parent and Class unset and scans no attributes.
        /// </summary>
        protected AbstractTarget(){}
        protected AbstractTarget(ICustomAttributeProvider member,ITarget parent,ITarget @class) {
            Member = member;            
            Parent = parent;
            Class = @class;           
            ScanAttributes(Member);
        }
        /// <summary>
        /// Inherited attributes are included. When several NamedAttribute instances are present,
        /// the last one seen sets Name, while every TagAttribute adds its tag.
        /// </summary>
        protected void ScanAttributes(ICustomAttributeProvider member) {
            var attrs = member.GetCustomAttributes(true);             
            foreach(var attr in attrs) {
                if(attr is NamedAttribute) {
                    var named = (NamedAttribute) attr;                    
                    Name = named.Name;
                }
                else if(attr is TagAttribute) {
                    var tags = (TagAttribute) attr;
                    Tag(tags.Tag);
                }
            }
        }

        /// <summary>
        /// Parent is formatted with its own ToString, so the output walks up the whole parent
        /// chain.
        /// </summary>
        public override string ToString() {
            var sb=new StringBuilder();
            sb.AppendLine(InternalToString());
            if(Parent != null) {
                sb.AppendFormat("Parent = {0}\n", Parent);
            }
            return sb.ToString();
        }
        public ITarget Parent { get; set; }
        public ITarget Class { get; set; }
        
        protected abstract string InternalToString();
        public abstract Type Type { get;}
        public abstract object Clone();
    }

}
