using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using JetBrains.Annotations;

namespace Utilities.Internal.Shared
{
    /// <summary>
    ///     This <see cref="ICancellationToken"/> packages together one or more "evaluators", which are encapsulated as <see cref="Predicate"/> delegates. Each
    ///     "evaluator" must return a kind of "token", which in the CLR will either be a <see cref="CancellationToken"/> or a <see cref="CancellationTokenSource"/>.
    ///     When an asynchronous method gets a hold of the <see cref="Token"/> (via the corresponding property of <see cref="ICancellationToken"/>), the first
    ///     time it happens, each evaluator will be asked to return its "token". The returned tokens are then combined (also "linked") into a single token,
    ///     and the asynchronous method gets a hold of it. This token is cached internally.
    /// </summary>
    internal sealed class CancellationTokenSourceFactory : ICancellationToken
    {
        #region Private Fields
        private CancellationTokenSource cancellationTokenSource;
        [NotNull]
        private readonly object syncObject = new object();
        [NotNull]
        private readonly List<Predicate> predicates = new List<Predicate>();
        [NotNull]
        private readonly List<IDisposable> disposables = new List<IDisposable>();
        [NotNull]
        private TaskCompletionSource<CancellationToken> valueTaskToken = new TaskCompletionSource<CancellationToken>();
        #endregion Private Fields

        #region Public Constructors
        public CancellationTokenSourceFactory(params Predicate[] predicates)
        {
            // Every evaluator must be non-null, because evaluators are only invoked later, on
            // first access, and a null one would fail there instead of here.
            if ((predicates.Length == 0) || predicates.Any(p => p == null))
            {
                throw new ArgumentException("predicates cannot be empty or null.");
            }

            this.predicates.AddRange(predicates);
        }

        /// <remarks>
        ///     If <paramref name="timeSpan"/> is zero then the token that is returned later from <see cref="Token"/> will be cancelled.
        /// </remarks>
        public CancellationTokenSourceFactory(TimeSpan timeSpan)
        {
            // The timeout source is created when the evaluator runs, so the countdown starts at
            // the first Token or TokenAsync access, not at construction.
            predicates.Add(() => new CancellationTokenSource(timeSpan));
        }

        public CancellationTokenSourceFactory(CancellationToken token)
        {
            // The captured token has no source here, so nothing is added to disposables for it.
            predicates.Add(() => token);
        }

        ~CancellationTokenSourceFactory()
        {
            Dispose();
        }
        #endregion Public Constructors

        #region Public Properties
        /// <remarks>
        ///     Calling this property has the side effect of gathering all cancellation tokens associated with the predicates that were passed to a constructor.
        /// </remarks>
        public CancellationTokenSource CancellationTokenSource
        {
            get
            {
                lock (syncObject)
                {
                    // While a source is cached the evaluators do not run again, and the lock keeps
                    // two concurrent first callers from building two sources.
                    InstantiateTokenUnsafe();

                    return cancellationTokenSource;
                }
            }
        }

        public CancellationToken Token => CancellationTokenSource.Token;

        public Task<CancellationToken> TokenAsync
        {
            get
            {
                lock (syncObject)
                {
                    InstantiateTokenUnsafe();

                    // InstantiateTokenUnsafe either completes this task or throws, so the task
                    // returned here is always already completed.
                    return valueTaskToken.Task;
                }
            }
        }
        #endregion Public Properties

        #region Public Methods
        /// <summary>
        /// In the single-source case that source is held only in the field; in the linked case the
        /// evaluator sources sit in disposables, so each is disposed once.
        /// </summary>
        public void Dispose()
        {
            lock (syncObject)
            {
                cancellationTokenSource?.Dispose();
                cancellationTokenSource = null;

                foreach (var disposable in disposables)
                {
                    disposable.Dispose();
                }

                disposables.Clear();
            }
        }
        #endregion Public Methods

        #region Private Methodss
        /// <summary>
        /// The caller must hold syncObject.
        /// </summary>
        private void InstantiateTokenUnsafe()
        {
            if (cancellationTokenSource == null)
            {
                var tokens = new List<CancellationToken>();
                var tokenSources = new List<CancellationTokenSource>();

                foreach (var predicate in predicates)
                {
                    var token = predicate();

                    // A null or any other type from an evaluator reaches the throw below; the
                    // field then stays null, so the next access runs every evaluator again.
                    if (token is CancellationToken)
                    {
                        var cancellationToken = (CancellationToken)token;
                        tokens.Add(cancellationToken);
                    }
                    else
                    {
                        if (token is CancellationTokenSource)
                        {
                            // This local shadows the field; the field is set only after the loop.
                            var cancellationTokenSource = (CancellationTokenSource)token;
                            tokenSources.Add(cancellationTokenSource);
                        }
                        else
                        {
                            throw new ArgumentException(
                                $"predicates can only return one of the following types: {typeof (CancellationToken).Name}, {typeof (CancellationTokenSource).Name}.");
                        }
                    }
                }

                // Linking is needed only to merge more than one signal. One timeout evaluator
                // gives one source and no tokens, so that source is cached as is; two timeouts, or
                // a timeout plus a token, give a linked source.
                if (tokens.Any() || (tokenSources.Count() > 1))
                {
                    // Only sources built by evaluators are tracked here; the linked source itself
                    // is disposed through the field.
                    disposables.AddRange(tokenSources);

                    tokens.AddRange(tokenSources.Select(p => p.Token));

                    cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(tokens.ToArray());
                }
                else
                {
                    // There is at least one evaluator and each yields exactly one item or throws,
                    // so exactly one source exists here.
                    cancellationTokenSource = tokenSources[0];
                }

                valueTaskToken.SetResult(cancellationTokenSource.Token);
            }
        }
        #endregion Private Methodss

        #region Public Delegates
        /// <remarks>
        ///     This delegate can only produce objects of one of the following types, otherwise an <see cref="ArgumentException"/> will be thrown:
        ///     <see cref="CancellationToken"/>, <see cref="CancellationTokenSource"/>.
        /// </remarks>
        public delegate object Predicate();
        #endregion Public Delegates
    }
}
