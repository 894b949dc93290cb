// Stands in for Serialize.Linq's Serialize.Linq.Nodes.ExpressionNode (the package is not served
// here): a serializable form of an expression tree that turns back into an Expression.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Serialize.Linq.Nodes
{
    /// <summary>
    /// Base of every node. A node keeps the expression kind and the type names it needs, so it can
    /// cross a process boundary as data and be rebuilt there.
    /// </summary>
    [DataContract]
    [KnownType(typeof(LambdaExpressionNode))]
    [KnownType(typeof(ParameterExpressionNode))]
    [KnownType(typeof(ConstantExpressionNode))]
    [KnownType(typeof(MemberExpressionNode))]
    [KnownType(typeof(BinaryExpressionNode))]
    [KnownType(typeof(UnaryExpressionNode))]
    [KnownType(typeof(MethodCallExpressionNode))]
    public abstract class ExpressionNode
    {
        [DataMember]
        public ExpressionType NodeType { get; set; }

        [DataMember]
        public string Type { get; set; }

        /// <summary>
        /// Rebuilds the lambda this node holds as a typed expression. The node must be a lambda
        /// whose parameters and result fit TDelegate.
        /// </summary>
        public Expression<TDelegate> ToExpression<TDelegate>()
        {
            if (!(this is LambdaExpressionNode lambda))
            {
                throw new InvalidOperationException("Only a lambda node turns into an Expression<" + typeof(TDelegate).Name + ">.");
            }
            var context = new ExpressionContext();
            var parameters = lambda.Parameters.Select(item => (ParameterExpression)item.ToExpression(context)).ToList();
            return Expression.Lambda<TDelegate>(lambda.Body.ToExpression(context), parameters);
        }

        public Expression ToExpression()
        {
            return ToExpression(new ExpressionContext());
        }

        internal abstract Expression ToExpression(ExpressionContext context);

        internal static ExpressionNode Create(Expression expression)
        {
            switch (expression)
            {
                case null:
                    return null;
                case LambdaExpression lambda:
                    return new LambdaExpressionNode { NodeType = lambda.NodeType, Type = TypeName.Of(lambda.Type), Body = Create(lambda.Body), Parameters = lambda.Parameters.Select(item => (ParameterExpressionNode)Create(item)).ToList() };
                case ParameterExpression parameter:
                    return new ParameterExpressionNode { NodeType = parameter.NodeType, Type = TypeName.Of(parameter.Type), Name = parameter.Name };
                case ConstantExpression constant:
                    return ConstantExpressionNode.From(constant);
                case MemberExpression member when member.Expression is ConstantExpression closure:
                    // A captured variable travels as its value.
                    var value = member.Member is System.Reflection.FieldInfo field ? field.GetValue(closure.Value) : ((System.Reflection.PropertyInfo)member.Member).GetValue(closure.Value);
                    return ConstantExpressionNode.From(Expression.Constant(value, member.Type));
                case MemberExpression member:
                    return new MemberExpressionNode { NodeType = member.NodeType, Type = TypeName.Of(member.Type), Expression = Create(member.Expression), DeclaringType = TypeName.Of(member.Member.DeclaringType), MemberName = member.Member.Name };
                case BinaryExpression binary:
                    return new BinaryExpressionNode { NodeType = binary.NodeType, Type = TypeName.Of(binary.Type), Left = Create(binary.Left), Right = Create(binary.Right) };
                case UnaryExpression unary:
                    return new UnaryExpressionNode { NodeType = unary.NodeType, Type = TypeName.Of(unary.Type), Operand = Create(unary.Operand) };
                case MethodCallExpression call:
                    var method = call.Method.IsGenericMethod ? call.Method.GetGenericMethodDefinition() : call.Method;
                    return new MethodCallExpressionNode
                    {
                        NodeType = call.NodeType,
                        Type = TypeName.Of(call.Type),
                        Object = Create(call.Object),
                        DeclaringType = TypeName.Of(call.Method.DeclaringType),
                        MethodName = call.Method.Name,
                        ParameterTypes = method.GetParameters().Select(item => item.ParameterType.ContainsGenericParameters ? null : TypeName.Of(item.ParameterType)).ToList(),
                        GenericArguments = call.Method.IsGenericMethod ? call.Method.GetGenericArguments().Select(TypeName.Of).ToList() : new List<string>(),
                        Arguments = call.Arguments.Select(Create).ToList(),
                    };
                default:
                    throw new NotSupportedException("Expression kind " + expression.NodeType + " is not supported.");
            }
        }
    }

    /// <summary>
    /// Parameters are looked up by name while a tree is rebuilt, so every use of a parameter binds
    /// to the one ParameterExpression the lambda declares.
    /// </summary>
    internal sealed class ExpressionContext
    {
        public Dictionary<string, ParameterExpression> Parameters { get; } = new Dictionary<string, ParameterExpression>();
    }

    internal static class TypeName
    {
        public static string Of(Type type)
        {
            return type.AssemblyQualifiedName;
        }

        /// <summary>
        /// Resolves by the assembly-qualified name first, then by full name among the loaded
        /// assemblies, so a different assembly version still resolves.
        /// </summary>
        public static Type Resolve(string name)
        {
            var type = System.Type.GetType(name, false);
            if (type != null)
            {
                return type;
            }
            var fullName = name.Split(',')[0].Trim();
            type = AppDomain.CurrentDomain.GetAssemblies().Select(item => item.GetType(fullName, false)).FirstOrDefault(item => item != null);
            if (type == null)
            {
                throw new TypeLoadException("Unable to resolve type \"" + name + "\".");
            }
            return type;
        }
    }
}
