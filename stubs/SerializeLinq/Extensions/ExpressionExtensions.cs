// Stands in for Serialize.Linq's Serialize.Linq.Extensions (the package is not served here): turns
// an expression tree into its serializable node.
using System.Linq.Expressions;
using Serialize.Linq.Nodes;

namespace Serialize.Linq.Extensions
{
    public static class ExpressionExtensions
    {
        public static ExpressionNode ToExpressionNode(this Expression expression)
        {
            return ExpressionNode.Create(expression);
        }
    }
}
