// Stand-in for the Xamarin.Android support libraries: Android.Support.V4.App. Fragments keep what is set on them;
// FragmentManager and FragmentTransaction only record operations (the running host executes them in a later step).
namespace Android.Support.V4.App
{
    using System;
    using System.Collections.Generic;
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using Android.Views;

    public class Fragment : Java.Lang.Object
    {
        FragmentManager childFragmentManager;

        public Fragment() { }

        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public Bundle Arguments { get; set; }
        public FragmentManager FragmentManager { get; internal set; }
        public FragmentManager ChildFragmentManager => childFragmentManager ?? (childFragmentManager = new FragmentManager(this));
        public Fragment ParentFragment { get; internal set; }
        public Fragment TargetFragment { get; private set; }
        public int TargetRequestCode { get; private set; }
        public View View { get; internal set; }
        public string Tag { get; internal set; }
        public int Id { get; internal set; }
        public bool HasOptionsMenu { get; set; }
        public bool MenuVisibility { get; set; } = true;
        public bool RetainInstance { get; set; }
        public virtual bool UserVisibleHint { get; set; } = true;
        public bool IsAdded => Activity != null && Added;
        public bool IsDetached { get; internal set; }
        public bool IsHidden { get; internal set; }
        public bool IsInLayout { get; internal set; }
        public bool IsRemoving { get; internal set; }
        public bool IsResumed { get; internal set; }
        public bool IsVisible => IsAdded && !IsHidden && View != null && View.Visibility == ViewStates.Visible;
        public LayoutInflater LayoutInflater => Activity?.LayoutInflater;
        public Android.Content.Res.Resources Resources => RequireContext().Resources;
        internal bool Added { get; set; }

        public Context RequireContext() => Context ?? throw new Java.Lang.IllegalStateException("Fragment " + this + " not attached to a context.");
        public FragmentActivity RequireActivity() => Activity ?? throw new Java.Lang.IllegalStateException("Fragment " + this + " not attached to an activity.");
        public string GetString(int resId) => Resources.GetString(resId);

        public void SetTargetFragment(Fragment fragment, int requestCode)
        {
            TargetFragment = fragment;
            TargetRequestCode = requestCode;
        }

        public void SetHasOptionsMenu(bool hasMenu) => HasOptionsMenu = hasMenu;
        public void SetMenuVisibility(bool menuVisible) => MenuVisibility = menuVisible;
        public void StartActivity(Intent intent) => RequireActivity().StartActivity(intent);
        public void StartActivityForResult(Intent intent, int requestCode) => RequireActivity().StartActivityForResult(intent, requestCode);

        [Obsolete("deprecated")]
        public virtual void OnAttach(Android.App.Activity activity) { }
        public virtual void OnAttach(Context context)
        {
            if (context is Android.App.Activity activity)
                OnAttach(activity);
        }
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
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void OnHiddenChanged(bool hidden) { }
        public virtual void OnLowMemory() { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual void OnPrepareOptionsMenu(IMenu menu) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
    }

    public class DialogFragment : Fragment, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
    {
        public const int StyleNormal = 0;
        public const int StyleNoTitle = 1;
        public const int StyleNoFrame = 2;
        public const int StyleNoInput = 3;

        bool dismissed = true;
        bool viewDestroyed;
        int backStackId = -1;

        public DialogFragment() { }

        public Dialog Dialog { get; internal set; }
        public bool ShowsDialog { get; set; } = true;
        public bool Cancelable { get; set; } = true;
        public int Style { get; private set; }
        public int Theme { get; private set; }

        public void SetStyle(int style, int theme)
        {
            Style = style;
            if (theme != 0)
                Theme = theme;
        }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(RequireActivity(), Theme);

        public virtual void Show(FragmentManager manager, string tag)
        {
            dismissed = false;
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public virtual int Show(FragmentTransaction transaction, string tag)
        {
            dismissed = false;
            transaction.Add(this, tag);
            viewDestroyed = false;
            backStackId = transaction.Commit();
            return backStackId;
        }

        public virtual void Dismiss() => DismissInternal(false);
        public virtual void DismissAllowingStateLoss() => DismissInternal(true);

        void DismissInternal(bool allowStateLoss)
        {
            if (dismissed)
                return;
            dismissed = true;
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
    }

    public class FragmentActivity : Android.App.Activity
    {
        FragmentManager supportFragmentManager;

        public FragmentActivity() { }

        public FragmentManager SupportFragmentManager => supportFragmentManager ?? (supportFragmentManager = new FragmentManager(this));

        public virtual void OnAttachFragment(Fragment fragment) { }
        public void SupportInvalidateOptionsMenu() => InvalidateOptionsMenu();
    }

    // FragmentManager: holds the fragments and back stack entries of one host (an activity or a parent fragment).
    // Transactions are queued on Commit; executing them (adding fragments to views, driving their lifecycle) is the
    // running host's work, so ExecutePendingTransactions leaves the queue as it is for now.
    public class FragmentManager : Java.Lang.Object
    {
        public const int PopBackStackInclusive = 1;

        internal readonly List<Fragment> added = new List<Fragment>();
        internal readonly List<BackStackRecord> backStack = new List<BackStackRecord>();
        internal readonly List<FragmentTransaction> pending = new List<FragmentTransaction>();
        int nextBackStackId;

        internal FragmentManager(FragmentActivity host) { Host = host; }
        internal FragmentManager(Fragment parent) { Parent = parent; }

        internal FragmentActivity Host { get; }
        internal Fragment Parent { get; }

        public IList<Fragment> Fragments => added.AsReadOnly();
        public int BackStackEntryCount => backStack.Count;
        public bool IsDestroyed { get; internal set; }
        public bool IsStateSaved { get; internal set; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public IBackStackEntry GetBackStackEntryAt(int index) => backStack[index];

        public Fragment FindFragmentById(int id)
        {
            for (int i = added.Count - 1; i >= 0; i--)
                if (added[i].Id == id)
                    return added[i];
            return null;
        }

        public Fragment FindFragmentByTag(string tag)
        {
            if (tag == null)
                return null;
            for (int i = added.Count - 1; i >= 0; i--)
                if (added[i].Tag == tag)
                    return added[i];
            return null;
        }

        public virtual bool ExecutePendingTransactions() => false;

        public void PopBackStack() => PopBackStackState(null, -1, 0);
        public void PopBackStack(string name, int flags) => PopBackStackState(name, -1, flags);
        public void PopBackStack(int id, int flags)
        {
            if (id < 0)
                throw new Java.Lang.IllegalArgumentException("Bad id: " + id);
            PopBackStackState(null, id, flags);
        }

        public bool PopBackStackImmediate() => PopBackStackState(null, -1, 0);
        public bool PopBackStackImmediate(string name, int flags) => PopBackStackState(name, -1, flags);
        public bool PopBackStackImmediate(int id, int flags)
        {
            if (id < 0)
                throw new Java.Lang.IllegalArgumentException("Bad id: " + id);
            return PopBackStackState(null, id, flags);
        }

        internal int AllocBackStackId() => nextBackStackId++;

        internal void Enqueue(FragmentTransaction transaction) => pending.Add(transaction);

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
            backStack.RemoveRange(index, backStack.Count - index);
            return true;
        }

        public interface IBackStackEntry : Android.Runtime.IJavaObject
        {
            int Id { get; }
            string Name { get; }
        }

        internal sealed class BackStackRecord : Java.Lang.Object, IBackStackEntry
        {
            public BackStackRecord(int id, string name, FragmentTransaction transaction) { Id = id; Name = name; Transaction = transaction; }
            public int Id { get; }
            public string Name { get; }
            public FragmentTransaction Transaction { get; }
        }
    }

    // FragmentTransaction: records its operations in order and hands itself to its manager on Commit.
    public class FragmentTransaction : Java.Lang.Object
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
            public int ContainerViewId;
            public string Tag;
            public int EnterAnim, ExitAnim, PopEnterAnim, PopExitAnim;
        }

        readonly FragmentManager manager;
        internal readonly List<Op> ops = new List<Op>();
        int enterAnim, exitAnim, popEnterAnim, popExitAnim;
        bool committed;
        bool allowAddToBackStack = true;

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        internal bool AddToBackStackRequested { get; private set; }
        internal string BackStackName { get; private set; }
        internal int Transition { get; private set; }
        internal bool AllowStateLoss { get; private set; }
        public bool IsEmpty => ops.Count == 0;
        public bool IsAddToBackStackAllowed => allowAddToBackStack;

        FragmentTransaction AddOp(Command command, Fragment fragment, int containerViewId = 0, string tag = null)
        {
            ops.Add(new Op
            {
                Command = command, Fragment = fragment, ContainerViewId = containerViewId, Tag = tag,
                EnterAnim = enterAnim, ExitAnim = exitAnim, PopEnterAnim = popEnterAnim, PopExitAnim = popExitAnim,
            });
            return this;
        }

        public FragmentTransaction Add(Fragment fragment, string tag) => AddOp(Command.Add, fragment, 0, tag);
        public FragmentTransaction Add(int containerViewId, Fragment fragment) => AddOp(Command.Add, fragment, containerViewId);
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => AddOp(Command.Add, fragment, containerViewId, tag);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            if (containerViewId == 0)
                throw new Java.Lang.IllegalArgumentException("Must use non-zero containerViewId");
            return AddOp(Command.Replace, fragment, containerViewId, tag);
        }

        public FragmentTransaction Remove(Fragment fragment) => AddOp(Command.Remove, fragment);
        public FragmentTransaction Hide(Fragment fragment) => AddOp(Command.Hide, fragment);
        public FragmentTransaction Show(Fragment fragment) => AddOp(Command.Show, fragment);
        public FragmentTransaction Detach(Fragment fragment) => AddOp(Command.Detach, fragment);
        public FragmentTransaction Attach(Fragment fragment) => AddOp(Command.Attach, fragment);

        public FragmentTransaction SetCustomAnimations(int enter, int exit) => SetCustomAnimations(enter, exit, 0, 0);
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
            BackStackName = name;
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
            CommitInternal(false);
            manager.ExecutePendingTransactions();
        }

        public void CommitNowAllowingStateLoss()
        {
            DisallowAddToBackStack();
            CommitInternal(true);
            manager.ExecutePendingTransactions();
        }

        // Android's commit: the transaction is queued; the returned id is its back stack entry id, or -1 when it is
        // not put on the back stack.
        int CommitInternal(bool allowStateLoss)
        {
            if (committed)
                throw new Java.Lang.IllegalStateException("commit already called");
            committed = true;
            AllowStateLoss = allowStateLoss;
            int id = AddToBackStackRequested ? manager.AllocBackStackId() : -1;
            BackStackId = id;
            manager.Enqueue(this);
            return id;
        }

        internal int BackStackId { get; private set; } = -1;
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
