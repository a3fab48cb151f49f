// Stand-in for the Xamarin.Android support libraries: Android.Support.V4.App. The FragmentManager runs its transactions
// as Android's does: Commit posts them to the UI thread (CommitNow / ExecutePendingTransactions run them at once), the
// fragments follow their host's state (the activity's, or the parent fragment's for a child manager) through
// OnAttach, OnCreate, OnCreateView (the view put in its container), OnViewCreated, OnActivityCreated, OnStart, OnResume and
// back down through OnPause, OnStop, OnDestroyView (the view taken out), OnDestroy, OnDetach; the back stack reverses
// transactions when popped. DialogFragment shows its dialog while it is started.
namespace Android.Support.V4.App
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using Android.Views;

    public class Fragment : Java.Lang.Object
    {
        internal const int Initializing = 0, Created = 1, ActivityCreated = 2, Started = 3, Resumed = 4;

        internal int state;
        internal bool added, removing, detached, hidden, hiddenChanged, deferStart, isCreated;
        internal int backStackNesting;
        internal int containerId;
        internal ViewGroup container;
        internal FragmentActivity host;
        FragmentManager childFragmentManager;
        LayoutInflater layoutInflater;
        bool userVisibleHint = true;

        public Fragment() { }

        public FragmentActivity Activity => host;
        public Context Context => host;
        public Bundle Arguments { get; set; }
        public FragmentManager FragmentManager { get; internal set; }
        public Fragment ParentFragment { get; internal set; }
        public Fragment TargetFragment { get; private set; }
        public int TargetRequestCode { get; private set; }
        public View View { get; internal set; }
        public string Tag { get; internal set; }
        public int Id { get; internal set; }
        public bool HasOptionsMenu { get; set; }
        public bool MenuVisibility { get; set; } = true;
        /// <summary>
        /// Only stored: nothing in this stub reads it, so a retained fragment is destroyed with its
        /// activity like any other. On Android, a retained fragment is kept across an activity
        /// recreated for a configuration change, skipping OnDestroy and OnCreate.
        /// </summary>
        public bool RetainInstance { get; set; }
        public bool IsAdded => host != null && added;
        public bool IsDetached => detached;
        public bool IsHidden => hidden;
        public bool IsInLayout { get; internal set; }
        public bool IsRemoving => removing;
        public bool IsResumed => state >= Resumed;
        /// <summary>
        /// Android's IsVisible also requires the view to be attached to a window (a non-null window
        /// token). This stub checks only added, not hidden, and the view's own visibility, so a
        /// view that is not yet attached can count as visible.
        /// </summary>
        public bool IsVisible => IsAdded && !IsHidden && View != null && View.Visibility == ViewStates.Visible;
        public Android.Content.Res.Resources Resources => RequireContext().Resources;
        internal bool IsInBackStack => backStackNesting > 0;

        // Android's setUserVisibleHint: a fragment not visible to the user is started after the others (deferred start).
        public virtual bool UserVisibleHint
        {
            get => userVisibleHint;
            set
            {
                if (!userVisibleHint && value && state < Started && FragmentManager != null && IsAdded)
                    FragmentManager.PerformPendingDeferredStart(this);
                userVisibleHint = value;
                deferStart = state < Started && !value;
            }
        }

        // As on Android, the child manager exists once the fragment is attached and follows the fragment's state.
        public FragmentManager ChildFragmentManager
        {
            get
            {
                if (childFragmentManager == null)
                {
                    if (host == null)
                        throw new Java.Lang.IllegalStateException("Fragment has not been attached yet.");
                    childFragmentManager = new FragmentManager(this);
                }
                return childFragmentManager;
            }
        }

        internal FragmentManager PeekChildFragmentManager => childFragmentManager;

        public LayoutInflater LayoutInflater => layoutInflater ?? PerformGetLayoutInflater(null);

        public Context RequireContext() => Context ?? throw new Java.Lang.IllegalStateException("Fragment " + this + " not attached to a context.");
        public FragmentActivity RequireActivity() => Activity ?? throw new Java.Lang.IllegalStateException("Fragment " + this + " not attached to an activity.");
        public string GetString(int resId) => Resources.GetString(resId);

        public void SetTargetFragment(Fragment fragment, int requestCode)
        {
            TargetFragment = fragment;
            TargetRequestCode = requestCode;
        }

        /// <summary>
        /// Only stored, as is MenuVisibility. Nothing in this stub calls OnCreateOptionsMenu,
        /// OnPrepareOptionsMenu or OnOptionsItemSelected on fragments. Android's FragmentActivity
        /// hands the options menu to added, shown fragments that have a menu and menu visibility,
        /// and changing either value on an added, shown fragment invalidates the activity's menu
        /// there.
        /// </summary>
        public void SetHasOptionsMenu(bool hasMenu) => HasOptionsMenu = hasMenu;
        public void SetMenuVisibility(bool menuVisible) => MenuVisibility = menuVisible;
        public void StartActivity(Intent intent) => RequireActivity().StartActivity(intent);
        public void StartActivityForResult(Intent intent, int requestCode) => StartActivityForResult(intent, requestCode, null);
        public void StartActivityForResult(Intent intent, int requestCode, Bundle options)
        {
            if (host == null)
                throw new Java.Lang.IllegalStateException("Fragment " + this + " not attached to Activity");
            host.StartActivityFromFragment(this, intent, requestCode, options);
        }

        [Obsolete("deprecated")]
        public virtual void OnAttach(Android.App.Activity activity) { }
        public virtual void OnAttach(Context context)
        {
            if (context is Android.App.Activity activity)
                OnAttach(activity);
        }
        public virtual void OnAttachFragment(Fragment childFragment) { }
        public virtual LayoutInflater OnGetLayoutInflater(Bundle savedInstanceState) => RequireActivity().LayoutInflater.CloneInContext(host);
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnViewStateRestored(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        /// <summary>
        /// Never called in this stub, and every lifecycle step here receives a null Bundle. On
        /// Android, fragment state is saved along with the activity's. When the activity is
        /// recreated, the fragments are re-created and their saved Bundles are passed to OnCreate,
        /// OnCreateView, OnViewCreated, OnActivityCreated and OnViewStateRestored.
        /// </summary>
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void OnHiddenChanged(bool hidden) { }
        public virtual void OnLowMemory() { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual void OnPrepareOptionsMenu(IMenu menu) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        // The steps the manager takes (Android's Fragment.performXxx): the state is set as Android sets it, and the
        // child manager follows.
        internal LayoutInflater PerformGetLayoutInflater(Bundle savedInstanceState) => layoutInflater = OnGetLayoutInflater(savedInstanceState);

        internal void PerformCreate(Bundle savedInstanceState)
        {
            state = Created;
            OnCreate(savedInstanceState);
            isCreated = true;
            childFragmentManager?.DispatchState(Created);
        }

        internal View PerformCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => OnCreateView(inflater, container, savedInstanceState);

        internal void PerformActivityCreated(Bundle savedInstanceState)
        {
            state = ActivityCreated;
            OnActivityCreated(savedInstanceState);
            childFragmentManager?.DispatchState(ActivityCreated);
        }

        internal void PerformStart()
        {
            childFragmentManager?.ExecPendingActions();
            state = Started;
            OnStart();
            childFragmentManager?.DispatchState(Started);
        }

        internal void PerformResume()
        {
            childFragmentManager?.ExecPendingActions();
            state = Resumed;
            OnResume();
            childFragmentManager?.DispatchState(Resumed);
            childFragmentManager?.ExecPendingActions();
        }

        internal void PerformPause()
        {
            childFragmentManager?.DispatchState(Started);
            state = Started;
            OnPause();
        }

        internal void PerformStop()
        {
            childFragmentManager?.DispatchState(ActivityCreated);
            state = ActivityCreated;
            OnStop();
        }

        internal void PerformDestroyView()
        {
            childFragmentManager?.DispatchState(Created);
            state = Created;
            OnDestroyView();
        }

        internal void PerformDestroy()
        {
            childFragmentManager?.DispatchDestroy();
            state = Initializing;
            isCreated = false;
            OnDestroy();
            childFragmentManager = null;
        }

        internal void PerformDetach()
        {
            OnDetach();
            layoutInflater = null;
            if (childFragmentManager != null)
            {
                childFragmentManager.DispatchDestroy();
                childFragmentManager = null;
            }
        }

        // Android's initState: what a fragment taken out of its manager forgets (the support library's keeps mParentFragment).
        internal void InitState()
        {
            added = removing = hidden = detached = false;
            IsInLayout = false;
            backStackNesting = 0;
            FragmentManager = null;
            childFragmentManager = null;
            host = null;
            Id = containerId = 0;
            Tag = null;
        }
    }

    public class DialogFragment : Fragment, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
    {
        public const int StyleNormal = 0;
        public const int StyleNoTitle = 1;
        public const int StyleNoFrame = 2;
        public const int StyleNoInput = 3;

        bool dismissed = true, shownByMe, viewDestroyed, cancelable = true;
        int backStackId = -1;

        public DialogFragment() { }

        public Dialog Dialog { get; internal set; }
        public bool ShowsDialog { get; set; } = true;
        public int Style { get; private set; }
        public int Theme { get; private set; }

        public bool Cancelable
        {
            get => cancelable;
            set
            {
                cancelable = value;
                Dialog?.SetCancelable(value);
            }
        }

        public void SetStyle(int style, int theme)
        {
            // Android's SetStyle also switches the theme to the platform's panel theme when the
            // style is StyleNoFrame or StyleNoInput. This stub keeps whatever Theme was set
            // before, so a zero theme with either style still gives the default dialog theme.
            Style = style;
            if (theme != 0)
                Theme = theme;
        }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(RequireActivity(), Theme);

        public virtual void Show(FragmentManager manager, string tag)
        {
            dismissed = false;
            shownByMe = true;
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public virtual int Show(FragmentTransaction transaction, string tag)
        {
            dismissed = false;
            shownByMe = true;
            transaction.Add(this, tag);
            viewDestroyed = false;
            backStackId = transaction.Commit();
            return backStackId;
        }

        public virtual void ShowNow(FragmentManager manager, string tag)
        {
            dismissed = false;
            shownByMe = true;
            manager.BeginTransaction().Add(this, tag).CommitNow();
        }

        public virtual void Dismiss() => DismissInternal(false);
        public virtual void DismissAllowingStateLoss() => DismissInternal(true);

        void DismissInternal(bool allowStateLoss)
        {
            if (dismissed)
                return;
            dismissed = true;
            shownByMe = false;
            Dialog?.Dismiss();
            viewDestroyed = true;
            if (backStackId >= 0)
            {
                FragmentManager?.PopBackStack(backStackId, FragmentManager.PopBackStackInclusive);
                backStackId = -1;
            }
            else if (FragmentManager != null)
            {
                var transaction = FragmentManager.BeginTransaction().Remove(this);
                if (allowStateLoss)
                    transaction.CommitAllowingStateLoss();
                else
                    transaction.Commit();
            }
        }

        public virtual void OnCancel(IDialogInterface dialog) { }

        public virtual void OnDismiss(IDialogInterface dialog)
        {
            if (!viewDestroyed)
                DismissInternal(true);
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            if (!shownByMe)
                dismissed = false;
        }

        public override void OnDetach()
        {
            base.OnDetach();
            if (!shownByMe && !dismissed)
                dismissed = true;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ShowsDialog = containerId == 0;
        }

        // Android's DialogFragment.onGetLayoutInflater: the dialog is made here, before OnCreateView.
        public override LayoutInflater OnGetLayoutInflater(Bundle savedInstanceState)
        {
            if (!ShowsDialog)
                return base.OnGetLayoutInflater(savedInstanceState);
            Dialog = OnCreateDialog(savedInstanceState);
            if (Dialog == null)
                return base.OnGetLayoutInflater(savedInstanceState);
            // For StyleNoInput, Android also sets the dialog window's not-focusable and
            // not-touchable flags. This stub only removes the title, so a StyleNoInput dialog here
            // still takes focus and touches.
            if (Style == StyleNoFrame || Style == StyleNoTitle || Style == StyleNoInput)
                Dialog.RequestWindowFeature(WindowFeatures.NoTitle);
            return LayoutInflater.From(Dialog.Context);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            if (!ShowsDialog || Dialog == null)
                return;
            if (View != null)
            {
                if (View.Parent != null)
                    throw new Java.Lang.IllegalStateException("DialogFragment can not be attached to a container view");
                Dialog.SetContentView(View);
            }
            if (Activity != null)
                Dialog.OwnerActivity = Activity;
            Dialog.SetCancelable(cancelable);
            Dialog.SetOnCancelListener(this);
            Dialog.SetOnDismissListener(this);
        }

        public override void OnStart()
        {
            base.OnStart();
            if (Dialog != null)
            {
                viewDestroyed = false;
                Dialog.Show();
            }
        }

        public override void OnStop()
        {
            base.OnStop();
            Dialog?.Hide();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            if (Dialog != null)
            {
                viewDestroyed = true;
                Dialog.Dismiss();
                Dialog = null;
            }
        }
    }

    public class FragmentActivity : Android.App.Activity
    {
        FragmentManager supportFragmentManager;
        readonly Dictionary<int, Fragment> pendingResults = new Dictionary<int, Fragment>();
        int nextRequestIndex;
        bool fragmentsCreated;

        public FragmentActivity() { }

        public FragmentManager SupportFragmentManager => supportFragmentManager ?? (supportFragmentManager = new FragmentManager(this));

        public virtual void OnAttachFragment(Fragment fragment) { }
        public void SupportInvalidateOptionsMenu() => InvalidateOptionsMenu();

        // The activity's lifecycle, handed to its fragments as Android's FragmentActivity does.
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SupportFragmentManager.DispatchState(Fragment.Created);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!fragmentsCreated)
            {
                fragmentsCreated = true;
                SupportFragmentManager.DispatchState(Fragment.ActivityCreated);
            }
            SupportFragmentManager.ExecPendingActions();
            SupportFragmentManager.DispatchState(Fragment.Started);
        }

        protected override void OnResume()
        {
            base.OnResume();
            SupportFragmentManager.ExecPendingActions();
        }

        protected override void OnPostResume()
        {
            base.OnPostResume();
            SupportFragmentManager.DispatchState(Fragment.Resumed);
        }

        protected override void OnPause()
        {
            base.OnPause();
            SupportFragmentManager.DispatchState(Fragment.Started);
        }

        protected override void OnStop()
        {
            base.OnStop();
            SupportFragmentManager.DispatchState(Fragment.ActivityCreated);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SupportFragmentManager.DispatchDestroy();
        }

        // Back pops the fragment back stack first; with nothing to pop, the activity's own back (finish).
        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate())
                base.OnBackPressed();
        }

        // Android's startActivityFromFragment: the request code carries the fragment's index in its upper 16 bits, so
        // the result comes back to that fragment.
        internal void StartActivityFromFragment(Fragment fragment, Intent intent, int requestCode, Bundle options)
        {
            if (requestCode == -1)
            {
                StartActivityForResult(intent, -1, options);
                return;
            }
            if ((requestCode & unchecked((int)0xffff0000)) != 0)
                throw new Java.Lang.IllegalArgumentException("Can only use lower 16 bits for requestCode");
            int index = nextRequestIndex++ & 0x7fff;
            pendingResults[index] = fragment;
            StartActivityForResult(intent, ((index + 1) << 16) + (requestCode & 0xffff), options);
        }

        protected override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
            int index = requestCode >> 16;
            if (index != 0)
            {
                index--;
                if (pendingResults.TryGetValue(index, out var fragment))
                {
                    pendingResults.Remove(index);
                    fragment.OnActivityResult(requestCode & 0xffff, (int)resultCode, data);
                }
                else
                    Android.Util.Log.Warn("FragmentActivity", "Activity result no fragment exists for index: 0x" + requestCode.ToString("x"));
                return;
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }
    }

    // FragmentManager: the fragments of one host (an activity, or a parent fragment for its child manager), its pending
    // transactions and its back stack.
    public class FragmentManager : Java.Lang.Object
    {
        public const int PopBackStackInclusive = 1;

        readonly List<Fragment> added = new List<Fragment>();
        readonly List<Fragment> active = new List<Fragment>();
        readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();
        readonly List<FragmentTransaction> backStackIndices = new List<FragmentTransaction>();
        readonly List<int> availBackStackIndices = new List<int>();
        readonly List<Action> pending = new List<Action>();
        readonly List<IOnBackStackChangedListener> backStackChangedListeners = new List<IOnBackStackChangedListener>();
        readonly FragmentActivity activity;
        int curState;
        bool executing, scheduled, havePendingDeferredStart;

        internal FragmentManager(FragmentActivity host) { activity = host; }
        internal FragmentManager(Fragment parent)
        {
            Parent = parent;
            curState = parent.state;
        }

        internal FragmentActivity Host => activity ?? Parent?.host;
        internal Fragment Parent { get; }

        public IList<Fragment> Fragments => added.ToList();
        public int BackStackEntryCount => backStack.Count;
        public bool IsDestroyed { get; private set; }
        /// <summary>
        /// Fixed to false in this stub. On Android it becomes true once the host's state has been
        /// saved (after OnSaveInstanceState or OnStop) and stays true until the host is started or
        /// created again.
        /// </summary>
        public bool IsStateSaved => false;

        public event EventHandler BackStackChanged;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public IBackStackEntry GetBackStackEntryAt(int index) => backStack[index];

        public void AddOnBackStackChangedListener(IOnBackStackChangedListener listener) => backStackChangedListeners.Add(listener);
        public void RemoveOnBackStackChangedListener(IOnBackStackChangedListener listener) => backStackChangedListeners.Remove(listener);

        public Fragment FindFragmentById(int id)
        {
            for (int i = added.Count - 1; i >= 0; i--)
                if (added[i].Id == id)
                    return added[i];
            for (int i = active.Count - 1; i >= 0; i--)
                if (active[i].Id == id)
                    return active[i];
            return null;
        }

        public Fragment FindFragmentByTag(string tag)
        {
            if (tag == null)
                return null;
            for (int i = added.Count - 1; i >= 0; i--)
                if (added[i].Tag == tag)
                    return added[i];
            for (int i = active.Count - 1; i >= 0; i--)
                if (active[i].Tag == tag)
                    return active[i];
            return null;
        }

        public virtual bool ExecutePendingTransactions() => ExecPendingActions();

        public void PopBackStack() => Enqueue(() => PopBackStackState(null, -1, 0), false);
        public void PopBackStack(string name, int flags) => Enqueue(() => PopBackStackState(name, -1, flags), false);
        public void PopBackStack(int id, int flags)
        {
            if (id < 0)
                throw new Java.Lang.IllegalArgumentException("Bad id: " + id);
            Enqueue(() => PopBackStackState(null, id, flags), false);
        }

        public bool PopBackStackImmediate() => PopImmediate(null, -1, 0);
        public bool PopBackStackImmediate(string name, int flags) => PopImmediate(name, -1, flags);
        public bool PopBackStackImmediate(int id, int flags)
        {
            if (id < 0)
                throw new Java.Lang.IllegalArgumentException("Bad id: " + id);
            return PopImmediate(null, id, flags);
        }

        bool PopImmediate(string name, int id, int flags)
        {
            ExecPendingActions();
            return PopBackStackState(name, id, flags);
        }

        // Android's allocBackStackIndex: the lowest freed index is used again, so the bottom entry of a stack that was
        // emptied gets 0 again.
        internal int AllocBackStackIndex(FragmentTransaction transaction)
        {
            if (availBackStackIndices.Count > 0)
            {
                int index = availBackStackIndices[availBackStackIndices.Count - 1];
                availBackStackIndices.RemoveAt(availBackStackIndices.Count - 1);
                backStackIndices[index] = transaction;
                return index;
            }
            backStackIndices.Add(transaction);
            return backStackIndices.Count - 1;
        }

        void FreeBackStackIndex(int index)
        {
            backStackIndices[index] = null;
            availBackStackIndices.Add(index);
        }

        // Commit: the action runs on the UI thread's next turn (or when someone executes the pending transactions).
        // After the host is gone the action is dropped.
        internal void Enqueue(Action action, bool allowStateLoss)
        {
            // Here the action is dropped without an error whether or not allowStateLoss is set.
            // The parameter is otherwise ignored, so a plain Commit never fails. Android's Enqueue
            // throws IllegalStateException in two cases unless state loss is allowed: after the
            // host is destroyed, and after its state has been saved.
            if (IsDestroyed || Host == null)
                return;
            pending.Add(action);
            if (scheduled)
                return;
            scheduled = true;
            new Handler(Looper.MainLooper).Post(() =>
            {
                scheduled = false;
                ExecPendingActions();
            });
        }

        internal bool ExecPendingActions()
        {
            // A nested call made while actions are already running returns false here, and those
            // actions run later in the outer loop. Android's ExecPendingActions throws
            // IllegalStateException when it is re-entered this way, or when it is called off the
            // main thread.
            if (executing)
                return false;
            bool didSomething = false;
            executing = true;
            try
            {
                while (pending.Count > 0)
                {
                    var action = pending[0];
                    pending.RemoveAt(0);
                    action();
                    didSomething = true;
                }
            }
            finally
            {
                executing = false;
            }
            if (havePendingDeferredStart)
            {
                havePendingDeferredStart = false;
                StartPendingDeferredFragments();
            }
            return didSomething;
        }

        // CommitNow: this transaction alone, at once (queued behind the running one when called from inside it).
        internal void ExecSingle(FragmentTransaction transaction)
        {
            // A CommitNow made from inside a running transaction is queued behind that transaction
            // here. Android's CommitNow throws IllegalStateException in that situation instead of
            // queueing.
            if (executing)
            {
                pending.Add(() => Execute(transaction));
                return;
            }
            if (IsDestroyed || Host == null)
                return;
            executing = true;
            try
            {
                Execute(transaction);
            }
            finally
            {
                executing = false;
            }
            if (havePendingDeferredStart)
            {
                havePendingDeferredStart = false;
                StartPendingDeferredFragments();
            }
        }

        void ReportBackStackChanged()
        {
            foreach (var listener in backStackChangedListeners.ToArray())
                listener.OnBackStackChanged();
            BackStackChanged?.Invoke(this, EventArgs.Empty);
        }

        // Android's executeOps without reordering: each op at once, the fragments it takes away moved down then, the
        // ones it brings brought up at the end.
        internal void Execute(FragmentTransaction t)
        {
            t.ExpandReplaceOps(added);
            if (t.AddToBackStackRequested)
                backStack.Add(t);
            t.BumpBackStackNesting(1);
            foreach (var op in t.ops)
            {
                var f = op.Fragment;
                switch (op.Command)
                {
                    case FragmentTransaction.Command.Add: AddFragment(f); break;
                    case FragmentTransaction.Command.Remove: RemoveFragment(f); break;
                    case FragmentTransaction.Command.Hide: HideFragment(f); break;
                    case FragmentTransaction.Command.Show: ShowFragment(f); break;
                    case FragmentTransaction.Command.Detach: DetachFragment(f); break;
                    case FragmentTransaction.Command.Attach: AttachFragment(f); break;
                }
                if (op.Command != FragmentTransaction.Command.Add)
                    MoveToExpectedState(f);
            }
            MoveToState(curState);
            if (t.AddToBackStackRequested)
                ReportBackStackChanged();
        }

        void ExecutePop(FragmentTransaction t)
        {
            t.BumpBackStackNesting(-1);
            for (int i = t.ops.Count - 1; i >= 0; i--)
            {
                var op = t.ops[i];
                var f = op.Fragment;
                switch (op.Command)
                {
                    case FragmentTransaction.Command.Add: RemoveFragment(f); break;
                    case FragmentTransaction.Command.Remove: AddFragment(f); break;
                    case FragmentTransaction.Command.Hide: ShowFragment(f); break;
                    case FragmentTransaction.Command.Show: HideFragment(f); break;
                    case FragmentTransaction.Command.Detach: AttachFragment(f); break;
                    case FragmentTransaction.Command.Attach: DetachFragment(f); break;
                }
                if (op.Command != FragmentTransaction.Command.Remove)
                    MoveToExpectedState(f);
            }
        }

        // Android's popBackStackState: with neither name nor id the top entry goes; otherwise every entry above the
        // named one, and that one too when PopBackStackInclusive is given.
        bool PopBackStackState(string name, int id, int flags)
        {
            int index;
            if (name == null && id < 0 && (flags & PopBackStackInclusive) == 0)
            {
                index = backStack.Count - 1;
                if (index < 0)
                    return false;
            }
            else
            {
                index = -1;
                if (name != null || id >= 0)
                {
                    for (index = backStack.Count - 1; index >= 0; index--)
                    {
                        var entry = backStack[index];
                        if ((name != null && name == entry.Name) || (id >= 0 && id == entry.Id))
                            break;
                    }
                    if (index < 0)
                        return false;
                    if ((flags & PopBackStackInclusive) != 0)
                    {
                        for (index--; index >= 0; index--)
                        {
                            var entry = backStack[index];
                            if (!((name != null && name == entry.Name) || (id >= 0 && id == entry.Id)))
                                break;
                        }
                    }
                }
                if (index == backStack.Count - 1)
                    return false;
                index++;
            }
            var popped = backStack.GetRange(index, backStack.Count - index);
            backStack.RemoveRange(index, backStack.Count - index);
            for (int i = popped.Count - 1; i >= 0; i--)
                ExecutePop(popped[i]);
            MoveToState(curState);
            foreach (var t in popped)
            {
                if (t.Id >= 0)
                    FreeBackStackIndex(t.Id);
                t.Id = -1;
            }
            ReportBackStackChanged();
            return true;
        }

        void AddFragment(Fragment f)
        {
            if (!active.Contains(f))
                active.Add(f);
            if (f.detached)
                return;
            if (added.Contains(f))
                throw new Java.Lang.IllegalStateException("Fragment already added: " + f);
            added.Add(f);
            f.added = true;
            f.removing = false;
            if (f.View == null)
                f.hiddenChanged = false;
        }

        void RemoveFragment(Fragment f)
        {
            bool inactive = !f.IsInBackStack;
            if (!f.detached || inactive)
            {
                added.Remove(f);
                f.added = false;
                f.removing = true;
            }
        }

        static void HideFragment(Fragment f)
        {
            if (f.hidden)
                return;
            f.hidden = true;
            f.hiddenChanged = !f.hiddenChanged;
        }

        static void ShowFragment(Fragment f)
        {
            if (!f.hidden)
                return;
            f.hidden = false;
            f.hiddenChanged = !f.hiddenChanged;
        }

        void DetachFragment(Fragment f)
        {
            if (f.detached)
                return;
            f.detached = true;
            if (f.added)
            {
                added.Remove(f);
                f.added = false;
            }
        }

        void AttachFragment(Fragment f)
        {
            if (!f.detached)
                return;
            f.detached = false;
            if (!f.added)
            {
                if (added.Contains(f))
                    throw new Java.Lang.IllegalStateException("Fragment already added: " + f);
                added.Add(f);
                f.added = true;
            }
        }

        // The host's state changed (FragmentActivity's lifecycle, or the parent fragment's perform steps).
        internal void DispatchState(int state)
        {
            executing = true;
            try
            {
                MoveToState(state);
            }
            finally
            {
                executing = false;
            }
            ExecPendingActions();
        }

        internal void DispatchDestroy()
        {
            IsDestroyed = true;
            ExecPendingActions();
            DispatchState(Fragment.Initializing);
            pending.Clear();
        }

        void MoveToState(int newState)
        {
            curState = newState;
            foreach (var f in added.ToArray())
                MoveToExpectedState(f);
            foreach (var f in active.ToArray())
                if ((f.removing || f.detached) && !added.Contains(f))
                    MoveToExpectedState(f);
            StartPendingDeferredFragments();
        }

        void StartPendingDeferredFragments()
        {
            foreach (var f in active.ToArray())
                PerformPendingDeferredStart(f);
        }

        internal void PerformPendingDeferredStart(Fragment f)
        {
            if (!f.deferStart)
                return;
            if (executing)
            {
                havePendingDeferredStart = true;
                return;
            }
            f.deferStart = false;
            MoveToExpectedState(f);
        }

        void MoveToExpectedState(Fragment f)
        {
            if (!active.Contains(f))
                return;
            int next = curState;
            if (f.removing)
                next = f.IsInBackStack ? Math.Min(next, Fragment.Created) : Math.Min(next, Fragment.Initializing);
            MoveToState(f, next);
            if (f.hiddenChanged)
            {
                if (f.View != null)
                    f.View.Visibility = f.hidden ? ViewStates.Gone : ViewStates.Visible;
                f.hiddenChanged = false;
                f.OnHiddenChanged(f.hidden);
            }
        }

        ViewGroup FindContainer(Fragment f)
        {
            View view;
            if (Parent != null)
                view = (Parent.View ?? throw new Java.Lang.IllegalStateException("Fragment " + Parent + " does not have a view")).FindViewById(f.containerId);
            else
                view = Host.FindViewById(f.containerId);
            if (view is ViewGroup group)
                return group;
            string name;
            try { name = Host.Resources.GetResourceName(f.containerId); }
            catch (Exception) { name = "unknown"; }
            throw new Java.Lang.IllegalArgumentException("No view found for id 0x" + f.containerId.ToString("x") + " (" + name + ") for fragment " + f);
        }

        // Android's moveToState(Fragment, newState): up through attach/create, view, activity-created, start, resume;
        // down through pause, stop, view destroyed, destroy/detach (then the manager forgets it).
        void MoveToState(Fragment f, int newState)
        {
            if ((!f.added || f.detached) && newState > Fragment.Created)
                newState = Fragment.Created;
            if (f.removing && newState > f.state)
                newState = f.state == Fragment.Initializing && f.IsInBackStack ? Fragment.Created : f.state;
            if (f.deferStart && f.state < Fragment.Started && newState > Fragment.ActivityCreated)
                newState = Fragment.ActivityCreated;
            if (f.state <= newState)
            {
                if (f.state == Fragment.Initializing && newState > Fragment.Initializing)
                {
                    f.host = Host;
                    f.ParentFragment = Parent;
                    f.FragmentManager = this;
                    f.OnAttach((Context)Host);
                    if (Parent == null)
                        Host.OnAttachFragment(f);
                    else
                        Parent.OnAttachFragment(f);
                    if (!f.isCreated)
                        f.PerformCreate(null);
                    else
                        f.state = Fragment.Created;
                }
                if (f.state == Fragment.Created && newState > Fragment.Created)
                {
                    var container = f.containerId != 0 ? FindContainer(f) : null;
                    f.container = container;
                    f.View = f.PerformCreateView(f.PerformGetLayoutInflater(null), container, null);
                    if (f.View != null)
                    {
                        if (container != null)
                            container.AddView(f.View);
                        if (f.hidden)
                            f.View.Visibility = ViewStates.Gone;
                        f.OnViewCreated(f.View, null);
                    }
                    f.PerformActivityCreated(null);
                    if (f.View != null)
                        f.OnViewStateRestored(null);
                }
                if (f.state == Fragment.ActivityCreated && newState > Fragment.ActivityCreated)
                    f.PerformStart();
                if (f.state == Fragment.Started && newState > Fragment.Started)
                    f.PerformResume();
            }
            else
            {
                if (f.state == Fragment.Resumed && newState < Fragment.Resumed)
                    f.PerformPause();
                if (f.state == Fragment.Started && newState < Fragment.Started)
                    f.PerformStop();
                if (f.state == Fragment.ActivityCreated && newState < Fragment.ActivityCreated)
                {
                    f.PerformDestroyView();
                    if (f.View != null && f.container != null && f.View.Parent == f.container)
                        f.container.RemoveView(f.View);
                    f.container = null;
                    f.View = null;
                    f.IsInLayout = false;
                }
                if (f.state == Fragment.Created && newState < Fragment.Created)
                {
                    f.PerformDestroy();
                    f.PerformDetach();
                    active.Remove(f);
                    added.Remove(f);
                    f.InitState();
                }
            }
            if (f.state != newState)
                f.state = newState;
        }

        public interface IBackStackEntry : Android.Runtime.IJavaObject
        {
            int Id { get; }
            string Name { get; }
        }

        public interface IOnBackStackChangedListener : Android.Runtime.IJavaObject
        {
            void OnBackStackChanged();
        }
    }

    // FragmentTransaction (Android's BackStackRecord): records its operations in order and hands itself to its manager
    // on Commit; on the back stack it is the entry that a pop reverses.
    public class FragmentTransaction : Java.Lang.Object, FragmentManager.IBackStackEntry
    {
        public const int TransitNone = 0;
        public const int TransitFragmentOpen = 4097;
        public const int TransitFragmentClose = 8194;
        public const int TransitFragmentFade = 4099;

        internal enum Command { Add, Replace, Remove, Hide, Show, Detach, Attach }

        internal sealed class Op
        {
            public Command Command;
            public Fragment Fragment;
            public int EnterAnim, ExitAnim, PopEnterAnim, PopExitAnim;
        }

        readonly FragmentManager manager;
        internal readonly List<Op> ops = new List<Op>();
        int enterAnim, exitAnim, popEnterAnim, popExitAnim;
        bool committed;
        bool allowAddToBackStack = true;

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        internal bool AddToBackStackRequested { get; private set; }
        internal string Name { get; private set; }
        internal int Id { get; set; } = -1;
        int FragmentManager.IBackStackEntry.Id => Id;
        string FragmentManager.IBackStackEntry.Name => Name;
        internal int Transition { get; private set; }
        public bool IsEmpty => ops.Count == 0;
        public bool IsAddToBackStackAllowed => allowAddToBackStack;

        FragmentTransaction AddOp(Command command, Fragment fragment)
        {
            ops.Add(new Op { Command = command, Fragment = fragment, EnterAnim = enterAnim, ExitAnim = exitAnim, PopEnterAnim = popEnterAnim, PopExitAnim = popExitAnim });
            return this;
        }

        // Android's doAddOp: the fragment belongs to this manager from now on, with its tag and container.
        FragmentTransaction DoAddOp(int containerViewId, Fragment fragment, string tag, Command command)
        {
            fragment.FragmentManager = manager;
            if (tag != null)
            {
                if (fragment.Tag != null && tag != fragment.Tag)
                    throw new Java.Lang.IllegalStateException("Can't change tag of fragment " + fragment + ": was " + fragment.Tag + " now " + tag);
                fragment.Tag = tag;
            }
            if (containerViewId != 0)
            {
                if (containerViewId == View.NoId)
                    throw new Java.Lang.IllegalArgumentException("Can't add fragment " + fragment + " with tag " + tag + " to container view with no id");
                if (fragment.Id != 0 && fragment.Id != containerViewId)
                    throw new Java.Lang.IllegalStateException("Can't change container ID of fragment " + fragment + ": was " + fragment.Id + " now " + containerViewId);
                fragment.Id = fragment.containerId = containerViewId;
            }
            return AddOp(command, fragment);
        }

        public FragmentTransaction Add(Fragment fragment, string tag) => DoAddOp(0, fragment, tag, Command.Add);
        public FragmentTransaction Add(int containerViewId, Fragment fragment) => DoAddOp(containerViewId, fragment, null, Command.Add);
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => DoAddOp(containerViewId, fragment, tag, Command.Add);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            if (containerViewId == 0)
                throw new Java.Lang.IllegalArgumentException("Must use non-zero containerViewId");
            return DoAddOp(containerViewId, fragment, tag, Command.Replace);
        }

        public FragmentTransaction Remove(Fragment fragment) => AddOp(Command.Remove, fragment);
        public FragmentTransaction Hide(Fragment fragment) => AddOp(Command.Hide, fragment);
        public FragmentTransaction Show(Fragment fragment) => AddOp(Command.Show, fragment);
        public FragmentTransaction Detach(Fragment fragment) => AddOp(Command.Detach, fragment);
        public FragmentTransaction Attach(Fragment fragment) => AddOp(Command.Attach, fragment);

        public FragmentTransaction SetCustomAnimations(int enter, int exit) => SetCustomAnimations(enter, exit, 0, 0);
        /// <summary>
        /// The animations and the transition are only recorded on each Op, and nothing in this stub
        /// plays them. Views are added and removed at once. Android animates the entering and
        /// exiting fragment views with these resources, using the pop pair when the entry is
        /// popped.
        /// </summary>
        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit)
        {
            enterAnim = enter;
            exitAnim = exit;
            popEnterAnim = popEnter;
            popExitAnim = popExit;
            return this;
        }

        public FragmentTransaction SetTransition(int transit)
        {
            Transition = transit;
            return this;
        }

        public FragmentTransaction AddToBackStack(string name)
        {
            if (!allowAddToBackStack)
                throw new Java.Lang.IllegalStateException("This FragmentTransaction is not allowed to be added to the back stack.");
            AddToBackStackRequested = true;
            Name = name;
            return this;
        }

        public FragmentTransaction DisallowAddToBackStack()
        {
            if (AddToBackStackRequested)
                throw new Java.Lang.IllegalStateException("This transaction is already being added to the back stack");
            allowAddToBackStack = false;
            return this;
        }

        public int Commit() => CommitInternal(false);
        public int CommitAllowingStateLoss() => CommitInternal(true);

        public void CommitNow()
        {
            DisallowAddToBackStack();
            MarkCommitted();
            manager.ExecSingle(this);
        }

        public void CommitNowAllowingStateLoss() => CommitNow();

        void MarkCommitted()
        {
            if (committed)
                throw new Java.Lang.IllegalStateException("commit already called");
            committed = true;
        }

        // Android's commit: the transaction is queued; the returned id is its back stack entry id, or -1 when it is
        // not put on the back stack.
        int CommitInternal(bool allowStateLoss)
        {
            MarkCommitted();
            Id = AddToBackStackRequested ? manager.AllocBackStackIndex(this) : -1;
            manager.Enqueue(() => manager.Execute(this), allowStateLoss);
            return Id;
        }

        // Android's expandOps: a Replace becomes the removal of every fragment in that container, then the add.
        internal void ExpandReplaceOps(List<Fragment> added)
        {
            var current = added.ToList();
            for (int i = 0; i < ops.Count; i++)
            {
                var op = ops[i];
                switch (op.Command)
                {
                    case Command.Add:
                    case Command.Attach:
                        current.Add(op.Fragment);
                        break;
                    case Command.Remove:
                    case Command.Detach:
                        current.Remove(op.Fragment);
                        break;
                    case Command.Replace:
                        var f = op.Fragment;
                        bool alreadyAdded = false;
                        for (int j = current.Count - 1; j >= 0; j--)
                        {
                            var old = current[j];
                            if (old.containerId != f.containerId)
                                continue;
                            if (old == f)
                            {
                                alreadyAdded = true;
                                continue;
                            }
                            ops.Insert(i++, new Op { Command = Command.Remove, Fragment = old, EnterAnim = op.EnterAnim, ExitAnim = op.ExitAnim, PopEnterAnim = op.PopEnterAnim, PopExitAnim = op.PopExitAnim });
                            current.RemoveAt(j);
                        }
                        if (alreadyAdded)
                        {
                            ops.RemoveAt(i--);
                        }
                        else
                        {
                            op.Command = Command.Add;
                            current.Add(f);
                        }
                        break;
                }
            }
        }

        internal void BumpBackStackNesting(int amount)
        {
            if (!AddToBackStackRequested)
                return;
            foreach (var op in ops)
                op.Fragment.backStackNesting += amount;
        }

        public override string ToString() => "BackStackEntry{#" + Id + (Name != null ? " " + Name : "") + "}";
    }

    public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        readonly FragmentManager fragmentManager;
        FragmentTransaction currentTransaction;
        Fragment currentPrimaryItem;

        protected FragmentPagerAdapter(FragmentManager fm) { fragmentManager = fm; }

        public abstract Fragment GetItem(int position);
        public virtual long GetItemId(int position) => position;

        public override void StartUpdate(ViewGroup container)
        {
            if (container.Id == -1)
                throw new Java.Lang.IllegalStateException("ViewPager with adapter " + this + " requires a view id");
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            if (currentTransaction == null)
                currentTransaction = fragmentManager.BeginTransaction();
            long itemId = GetItemId(position);
            string name = MakeFragmentName(container.Id, itemId);
            Fragment fragment = fragmentManager.FindFragmentByTag(name);
            if (fragment != null)
            {
                currentTransaction.Attach(fragment);
            }
            else
            {
                fragment = GetItem(position);
                currentTransaction.Add(container.Id, fragment, name);
            }
            if (fragment != currentPrimaryItem)
            {
                fragment.SetMenuVisibility(false);
                fragment.UserVisibleHint = false;
            }
            return fragment;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue)
        {
            if (currentTransaction == null)
                currentTransaction = fragmentManager.BeginTransaction();
            currentTransaction.Detach((Fragment)objectValue);
        }

        public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object objectValue)
        {
            var fragment = (Fragment)objectValue;
            if (fragment != currentPrimaryItem)
            {
                if (currentPrimaryItem != null)
                {
                    currentPrimaryItem.SetMenuVisibility(false);
                    currentPrimaryItem.UserVisibleHint = false;
                }
                if (fragment != null)
                {
                    fragment.SetMenuVisibility(true);
                    fragment.UserVisibleHint = true;
                }
                currentPrimaryItem = fragment;
            }
        }

        public override void FinishUpdate(ViewGroup container)
        {
            if (currentTransaction != null)
            {
                currentTransaction.CommitNowAllowingStateLoss();
                currentTransaction = null;
            }
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object objectValue) => ((Fragment)objectValue).View == view;

        static string MakeFragmentName(int viewId, long id) => "android:switcher:" + viewId + ":" + id;
    }

    public class ActivityCompat : Android.Support.V4.Content.ContextCompat
    {
        protected ActivityCompat() { }

        /// <summary>
        /// Both calls go straight to the API 23 Activity methods. Below API 23, Android's
        /// ActivityCompat asks nothing: RequestPermissions reports the current grant state to an
        /// activity that implements the permission-result callback, and
        /// ShouldShowRequestPermissionRationale returns false.
        /// </summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
            => activity.RequestPermissions(permissions, requestCode);

        public static bool ShouldShowRequestPermissionRationale(Android.App.Activity activity, string permission)
            => activity.ShouldShowRequestPermissionRationale(permission);
    }

    public class NotificationCompat : Java.Lang.Object
    {
        public const int PriorityDefault = 0;

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context) { Context = context; }
            public Builder(Context context, string channelId) { Context = context; ChannelId = channelId; }

            public Context Context { get; }
            public string ChannelId { get; private set; }
            public string ContentTitle { get; private set; }
            public string ContentText { get; private set; }
            public int SmallIcon { get; private set; }
            public PendingIntent ContentIntent { get; private set; }
            public bool AutoCancel { get; private set; }
            public int Priority { get; private set; }

            public Builder SetChannelId(string channelId) { ChannelId = channelId; return this; }
            public Builder SetContentTitle(string title) { ContentTitle = title; return this; }
            public Builder SetContentTitle(Java.Lang.ICharSequence title) => SetContentTitle(title?.ToString());
            public Builder SetContentText(string text) { ContentText = text; return this; }
            public Builder SetContentText(Java.Lang.ICharSequence text) => SetContentText(text?.ToString());
            public Builder SetSmallIcon(int icon) { SmallIcon = icon; return this; }
            public Builder SetContentIntent(PendingIntent intent) { ContentIntent = intent; return this; }
            public Builder SetAutoCancel(bool autoCancel) { AutoCancel = autoCancel; return this; }
            public Builder SetPriority(int priority) { Priority = priority; return this; }

            public Notification Build()
            {
                var notification = new Notification
                {
                    Icon = SmallIcon,
                    ContentIntent = ContentIntent,
                    ChannelId = ChannelId,
                    Priority = Priority,
                };
                if (ContentTitle != null)
                    notification.Extras.PutString(Notification.ExtraTitle, ContentTitle);
                if (ContentText != null)
                    notification.Extras.PutString(Notification.ExtraText, ContentText);
                if (AutoCancel)
                    notification.Flags |= NotificationFlags.AutoCancel;
                return notification;
            }
        }
    }

    // JobIntentService: as Android's (pre-O path), EnqueueWork starts the service with the work intent; the service
    // queues each intent it is started with and hands them, one after another, to OnHandleWork on a worker thread.
    public abstract class JobIntentService : Service
    {
        readonly object sync = new object();
        readonly Queue<KeyValuePair<Intent, int>> pending = new Queue<KeyValuePair<Intent, int>>();
        System.Threading.Thread worker;

        protected JobIntentService() { }

        public static void EnqueueWork(Context context, Java.Lang.Class cls, int jobId, Intent work)
        {
            if (work == null)
                throw new Java.Lang.IllegalArgumentException("work must not be null");
            // jobId is ignored, and the work always goes through StartService. On API 26 and
            // later, Android's JobIntentService schedules the work through JobScheduler under that
            // id. Before API 26 it also holds a wake lock while the work is queued. In this stub,
            // OnBind returns null on every API level.
            context.StartService(new Intent(work).SetComponent(new ComponentName(context, cls)));
        }

        public static void EnqueueWork(Context context, ComponentName component, int jobId, Intent work)
        {
            if (work == null)
                throw new Java.Lang.IllegalArgumentException("work must not be null");
            context.StartService(new Intent(work).SetComponent(component));
        }

        protected abstract void OnHandleWork(Intent intent);

        public virtual bool OnStopCurrentWork() => true;
        public bool IsStopped { get; private set; }

        public override IBinder OnBind(Intent intent) => null;

        public override StartCommandResult OnStartCommand(Intent intent, [Android.Runtime.GeneratedEnum] StartCommandFlags flags, int startId)
        {
            lock (sync)
            {
                pending.Enqueue(new KeyValuePair<Intent, int>(intent ?? new Intent(), startId));
                if (worker == null)
                {
                    worker = new System.Threading.Thread(Work) { IsBackground = true, Name = "JobIntentService[" + GetType().Name + "]" };
                    worker.Start();
                }
            }
            return StartCommandResult.RedeliverIntent;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            lock (sync)
            {
                IsStopped = true;
                if (pending.Count > 0)
                    OnStopCurrentWork();
                pending.Clear();
            }
        }

        void Work()
        {
            while (true)
            {
                KeyValuePair<Intent, int> next;
                lock (sync)
                {
                    if (pending.Count == 0 || IsStopped)
                    {
                        worker = null;
                        break;
                    }
                    next = pending.Dequeue();
                }
                OnHandleWork(next.Key);
            }
            StopSelf();
        }
    }
}
