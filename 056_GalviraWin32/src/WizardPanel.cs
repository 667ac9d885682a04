/*
 * Provides the base for wizard pages: a panel that starts hidden and whose internal PanelEnter,
 * PanelActivate, PanelDeactivate and PanelNext entry points each pass a context object to an
 * overridable protected hook. WizardPanelEx narrows that context to a reference type. It seals the
 * object-typed hooks and casts the context before calling typed overloads, so its subclasses
 * override only the typed versions.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Galvira.Win32
    {
    public abstract class WizardPanel : ThemePanel
        {
        private const int DEFAULTWIDTH = 480;
        private const int DEFAULTHEIGHT = 320;

        private bool m_fNeverComeBack = false;
        private bool m_fFinish = false;

        protected WizardPanel()
            {
            // The panel starts hidden, so whatever shows it must set Visible itself.
            this.Visible = false;
            }

        public WizardForm Wizard
            {
            // Yields null when there is no parent or the parent is not a WizardForm, because 'as'
            // does not throw.
            get { return this.Parent as WizardForm; }
            }

        public bool NeverComeBack
            {
            get { return this.m_fNeverComeBack; }
            set { this.m_fNeverComeBack = value; }
            }

        public bool PanelFinish
            {
            get { return this.m_fFinish; }
            set { this.m_fFinish = value; }
            }

        protected virtual void OnPanelEnter( Object aContext )
            {
            }

        protected virtual void OnPanelActivate( Object aContext )
            {
            }

        protected virtual void OnPanelDeactivate( Object aContext )
            {
            }

        /// <summary>
        /// The default accepts by returning true; PanelNext hands an override's false back to its
        /// caller unchanged.
        /// </summary>
        protected virtual Boolean OnPanelNext( Object aContext )
            {
            return true;
            }

        internal void PanelEnter( Object aContext )
            {
            this.OnPanelEnter( aContext );
            }

        internal void PanelActivate( Object aContext )
            {
            this.OnPanelActivate( aContext );
            }

        internal void PanelDeactivate( Object aContext )
            {
            this.OnPanelDeactivate( aContext );
            }

        internal Boolean PanelNext( Object aContext )
            {
            return this.OnPanelNext( aContext );
            }

        protected override System.Drawing.Size DefaultSize
            {
            // Panels created without an explicit size come out 480 by 320.
            get { return new System.Drawing.Size( DEFAULTWIDTH, DEFAULTHEIGHT ); }
            }
        }

    public abstract class WizardPanelEx<TObjectContext> : WizardPanel
        where TObjectContext : class
        {
        protected WizardPanelEx()
            {
            }

        /// <summary>
        /// These are the typed hooks subclasses override; the sealed object overrides below route
        /// every call here.
        /// </summary>
        protected virtual void OnPanelEnter( TObjectContext aContext )
            {
            }

        protected virtual void OnPanelActivate( TObjectContext aContext )
            {
            }

        protected virtual void OnPanelDeactivate( TObjectContext aContext )
            {
            }

        protected virtual Boolean OnPanelNext( TObjectContext aContext )
            {
            return true;
            }

        protected sealed override void OnPanelEnter( Object aContext )
            {
            // The argument is already TObjectContext, so overload resolution binds to the typed
            // virtual rather than recursing into this sealed override.
            this.OnPanelEnter( WizardPanelEx<TObjectContext>._GetTypedContext( aContext ) );
            }

        protected sealed override void OnPanelActivate( Object aContext )
            {
            this.OnPanelActivate( WizardPanelEx<TObjectContext>._GetTypedContext( aContext ) );
            }

        protected sealed override void OnPanelDeactivate( Object aContext )
            {
            this.OnPanelDeactivate( WizardPanelEx<TObjectContext>._GetTypedContext( aContext ) );
            }

        protected sealed override Boolean OnPanelNext( Object aContext )
            {
            return this.OnPanelNext( WizardPanelEx<TObjectContext>._GetTypedContext( aContext ) );
            }

        private static TObjectContext _GetTypedContext( Object aContext )
            {
            // A null context passes through as null because TObjectContext is a reference type; a
            // non-null context of any other type throws InvalidCastException.
            return (TObjectContext)aContext;
            }
        }
    }
