using Fenreria.Interfaces;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.Shared.UI
{
    /// <summary>
    /// The abstract class <see cref="AbstractGUI"/> serves as basic structure of every presentation class in the system.
    /// <br />
    /// In case the behaviour of this class should differ from the implementation of the abstract class make sure to derive from the <see cref="IAbstractGUI"/> interface instead.
    /// </summary>
    public abstract class AbstractGUI : IAbstractGUI
    {
        /// <inheritdoc/>
        public ICoreLogicTrunk CoreLogicTrunk { get; }

        /// <inheritdoc/>
        public abstract object UICollection { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractGUI"/> class.
        /// </summary>
        /// <param name="trunk">
        /// The <see cref="ICoreLogicTrunk"/> instance to use as core logic.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when the specified <paramref name="trunk"/> is null.
        /// </exception>
        protected AbstractGUI(ICoreLogicTrunk trunk)
        {
            // The null check runs before any subclass constructor body, so CoreLogicTrunk is never
            // null in a constructed instance. It has no setter, so derived classes cannot replace
            // or clear the reference after construction and may rely on it throughout their
            // lifetime.
            CoreLogicTrunk = trunk ?? throw new ArgumentNullException(nameof(trunk));
        }
    }
}
