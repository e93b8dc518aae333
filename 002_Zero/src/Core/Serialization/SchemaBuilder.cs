/*
 * Builds a CompactModel for T through chained calls. Id sets the model id, Add records a member
 * with its tag, and Done lays the members out by tag. Done returns the model ready for
 * CompactSerializer.Add.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;

namespace Zero.Core.Serialization {
    public class SchemaBuilder<T> {
        readonly CompactModel _model=new CompactModel();
        public SchemaBuilder()
        {
            _model.Type = typeof(T);
        }
       
        public SchemaBuilder<T> Id(int tag) {            
            _model.Id = tag;
            return this;
        }

        /// <summary>
        /// With forceVariant, Variant is passed as the member's wire type. Otherwise None is
        /// passed, and WriteUnknow resolves it from the value's type at write time.
        /// </summary>
        public SchemaBuilder<T> Add(Expression<Func<T, object>> expr, int tag,bool forceVariant=true) {            
            var property = Reflector.Member(expr);            
            _model.Members.Add(new CompactMember(property,tag,forceVariant?WireType.Variant:WireType.None));                                   
            return this;            
        }
        public object Done() {
                        
            // Each duplicated tag is reported once, the first time it is seen.
            var set = new HashSet<int>();
            int top = 0;
            foreach(var item in _model.Members) {                                
                var tag = item.Tag;
                var count = _model.Members.Count(x => x.Tag == tag);
                if(top < tag) top = tag;
                if(set.Add(tag) && count > 1) {
                    Console.WriteLine("[Warn] duplicate tag : " + tag);
                }
            }
            var items = new List<CompactMember>(_model.Members);
            _model.Members.Clear();

            // Members becomes a list indexed by tag, with null in unused slots: tags 1 and 3 give
            // [null, m1, null, m3]. When tags are duplicated, the last added member takes the
            // slot.
            for(int i = 0; i <= top; i++)
                _model.Members.Add(null);
            for(int i = 0; i < items.Count; i++) {
                var item = items[i];
                _model.Members[item.Tag] = item;
            }

            return _model;
        }
    }
}
