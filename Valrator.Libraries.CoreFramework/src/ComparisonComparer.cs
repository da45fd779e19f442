namespace Valrator.Libraries.CoreFramework
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Defines an <see cref="System.Collections.Generic.IComparer{T}"/> that delegates to a <see cref="Comparison{T}"/>.
    /// </summary>
    public sealed class ComparisonComparer<T> : IComparer<T>
    {
        private readonly Comparison<T> comparison;

        /// <summary>
        /// Initializes a new instance of the <see cref="ComparisonComparer{T}"/> class.
        /// </summary>
        /// <param name="comparison">
        /// The comparison used to perform the comparison.
        /// </param>
        public ComparisonComparer(Comparison<T> comparison)
        {
            // Failing here, at construction, keeps Compare from hitting a null delegate later,
            // when the comparer may already be inside a sort.
            if (comparison == null)
            {
                throw new ArgumentNullException(nameof(comparison));
            }

            this.comparison = comparison;
        }

        /// <summary>
        /// Compares two objects and returns a value indicating whether one is less than, equal to, or greater than the other.
        /// </summary>
        public int Compare(T x, T y)
        {
            // The delegate's sign is passed through unchanged; zero means equal, so sorts and
            // sorted collections rely on it being consistent.
            return this.comparison(x, y);
        }
    }
}
