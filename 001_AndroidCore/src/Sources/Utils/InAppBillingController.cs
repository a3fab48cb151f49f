/*
 * Wraps the in-app billing plugin so the app can list the store products named in the freemium
 * configuration, buy one, read the purchases the account owns and register them with the user
 * profile backend. Each store call connects first and disconnects in a finally block, so no
 * connection outlives the operation. Failures go through HandleException, which turns store error
 * codes into localized text for the error callback. RequestOwnedPurchases fills the cached
 * OwnedPurchases list, and HasAnyActivePurchase and RegisterOwnedPurchases read that cache, so it
 * must run before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Util;
using SolvoVia.Authentication.Server.Contracts;
using SolvoVia.Common;
using static SolvoVia.Configuration.PublisherBrandingConfiguration.Freemium;
using Java.Lang;
using Mobile.Core.Tools;
using Mobile.Tools;
using MobileBackend.UserData;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Exception = System.Exception;
using Application = Mobile.Tools.Application;
using Notification = Mobile.Tools.Notification;

namespace Android.Core.Sources.Utils
{
	public class InAppBillingController
	{
		#region Fields 

		const string Tag = nameof(InAppBillingController);

		private Activity mActivity;

		private IInAppBilling billing;
		private bool isConnected;
		
		private Action<PurchaseResponse> onBuyAction;
		private Action<string> onErrorAction;
		/// <summary>
		/// Cache of the last RequestOwnedPurchases result; it stays null until that method
		/// completes.
		/// </summary>
		private IList<InAppBillingPurchase> OwnedPurchases { get; set; }

		#endregion

		#region Methods 

		public InAppBillingController(Activity activity,
			Action<PurchaseResponse> onBuyAction,
			Action<string> onErrorAction)
		{
			this.mActivity = activity;

			this.billing = CrossInAppBilling.Current;
			
			this.onBuyAction = onBuyAction;
			this.onErrorAction = onErrorAction;
		}
		
		/// <summary>
		/// Broadcasts a purchase-status notification carrying the success flag; any exception while
		/// posting is swallowed so the caller never sees one.
		/// </summary>
		public void RefreshPurchaseViewModelProvider(bool success)
		{
			try
			{
				Mobile.Tools.Notification notification =
					new Mobile.Tools.Notification(Mobile.Tools.Notification.PurchaseStatusChanged, this, success);
				NotificationCenter.Default.PostNotification(notification);
			}
			catch
			{
			}
		}
		
		/// <summary>
		/// Reports the combined subscription and one-time product details through responseAction,
		/// or reports an error when the connection fails or nothing was found.
		/// </summary>
		public async Task RequestAvailableProducts(ResponseAction<IList<InAppBillingProduct>> responseAction)
		{
			// Configuration entries are split by their type: one-time purchases are queried as
			// InAppPurchase items, subscription periods as Subscription items.
			List<string> skuProducts = Application.config.freemium.GetAllInAppPurchases().FindAll(
					a => a is InAppOnetimePurchase
				).Select(
					item => item.purchaseId
				).ToList();
			List<string> skuSubscriptions = Application.config.freemium.GetAllInAppPurchases().FindAll(
					a => a is InAppSubscriptionPeriod
				).Select(
					item => item.purchaseId
				).ToList();
			
			var allItems = new List<InAppBillingProduct>();
			try
			{
				if (!await billing.ConnectAsync(ItemType.InAppPurchase))
				{
					responseAction.InvokeError(Localized.Billing.Android.UnknownError);
					return;
				}

				var items = await billing.GetProductInfoAsync(ItemType.Subscription, skuSubscriptions.ToArray());
				if (items != null)
				{
					allItems.AddRange(items);
				}

				// One-time SKUs are queried in concurrent batches of 20: with 45 SKUs, x = 0, 1
				// and 2 take 20, 20 and 5 ids, and higher x values take an empty array.
				var productResults = new List<Task<IEnumerable<InAppBillingProduct>>>();
				for (int x = 0; x < skuProducts.Count + 1; x++)
				{
					productResults.Add(billing.GetProductInfoAsync(ItemType.InAppPurchase, skuProducts.Skip(x*20).Take(20).ToArray()));
				}

				await Task.WhenAll(productResults);
				foreach (var result in productResults)
				{
					if (result.Result != null)
					{
						allItems.AddRange(result.Result);
					}
				}
			}
			catch (Exception ex)
			{
				// After an exception the items gathered so far still reach the count check below,
				// so the error callback can fire as well as onErrorAction.
				await HandleException(ex);
			}
			finally
			{
				await billing.DisconnectAsync();
			}

			if (allItems.Count == 0)
			{
				responseAction.InvokeError(Localized.Billing.Android.NoProductsToPurchase);
				return;
			}

			responseAction.InvokeSuccess(allItems.ToList());
		}

		public async Task BuyProduct(InAppBillingProduct product)
		{
			// Products that are not configured as one-time purchases are bought as subscriptions.
			var type = ItemType.Subscription;
			
			if (Application.config.freemium.GetAllInAppPurchases().FindAll(
					a => a is InAppOnetimePurchase
				).Select(
					item => item.purchaseId
				).ToList().Contains(product.ProductId))
			{
				type = ItemType.InAppPurchase;
			}
			try
			{
				if (!await billing.ConnectAsync(type))
				{
					throw new Exception("No connection to Google Play");
				}

				// A new GUID is passed as the payload, so each purchase request carries a distinct
				// value.
				var purchase = await billing.PurchaseAsync(product.ProductId, type, Guid.NewGuid().ToString(), null);
				// Pending payments and null results are not reported, so onBuyAction only sees
				// purchases that are not awaiting payment.
				if (purchase != null && purchase.State != PurchaseState.PaymentPending)
				{
					onBuyAction?.Invoke(new PurchaseResponse(purchase, 
						purchase.TransactionDateUtc.ToString(), 
						null));
				}
			}
			catch (Exception ex)
			{
				await HandleException(ex);
			}
			finally
			{
				await billing.DisconnectAsync();
			}
		}

		/// <summary>
		/// Returns true when the cached list holds at least one purchase in the Purchased state; it
		/// is false before RequestOwnedPurchases has run.
		/// </summary>
		public bool HasAnyActivePurchase()
		{
			if (OwnedPurchases != null)
			{
				return OwnedPurchases.Any(p => p.State == PurchaseState.Purchased);
			}

			return false;
		}

		/// <summary>
		/// The gate needs only one Purchased item, yet every cached purchase, whatever its state,
		/// is then sent to the backend concurrently.
		/// </summary>
		public async Task RegisterOwnedPurchases(bool showDialog)
		{
			if (!HasAnyActivePurchase())
			{
				if (showDialog)
					ShowDialog(Localized.Billing.NoPurchasesForTheAccount, true);
				
				return;
			}
			
			try
			{
				await Task.WhenAll(OwnedPurchases.Select(p => {
					var purchaseData = Utils.PurchaseToStoreData(mActivity, p, null);
					return UserProfile.RegisterGooglePlayPurchase(purchaseData);
				}));

				if (showDialog)
					ShowDialog(Localized.Billing.ProcessingPurchase, false);
			}
			catch (Exception exception)
			{
				Console.WriteLine(exception);
				await HandleException(exception);
			}
		}

		/// <summary>
		/// Registers the owned purchases and then asks the backend to restore them; any exception
		/// is turned into a restore failure result.
		/// </summary>
		public async Task<SubscriptionUpdateResult> RegisterAndRestorePurchases()
		{
			try
			{
				await RegisterOwnedPurchases(true);
				return await UserProfile.RestorePurchases();
			}
			catch (Exception exception)
			{
				Console.WriteLine(exception);
				return SubscriptionUpdateResult.RestorePurchaseFail();
			}
		}

		/// <summary>
		/// Subscriptions are read before one-time purchases; on a failed connection or an exception
		/// the cache is still replaced with whatever was collected, possibly an empty list.
		/// </summary>
		public async Task<IList<InAppBillingPurchase>> RequestOwnedPurchases()
		{
			var allItems = new List<InAppBillingPurchase>();
			try
			{
				if (!await billing.ConnectAsync(ItemType.InAppPurchase))
				{
					return allItems;
				}

				var subscriptionItems = await billing.GetPurchasesAsync(ItemType.Subscription);
				if (subscriptionItems != null)
				{
					allItems.AddRange(subscriptionItems);
				}

				var productResultPurchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);
				if (productResultPurchases != null)
				{
					allItems.AddRange(productResultPurchases);
				}
			}
			catch (Exception ex)
			{
				await HandleException(ex);
			}
			finally
			{
				await billing.DisconnectAsync();
			}

			OwnedPurchases = allItems;
			return allItems;
		}

		/// <summary>
		/// Maps store errors to localized messages for onErrorAction; other exceptions pass their
		/// own Message.
		/// </summary>
		private async Task HandleException(Exception exception)
		{
			string messageDialog = string.Empty;
			if (exception is InAppBillingPurchaseException)
			{
				switch ((exception as InAppBillingPurchaseException).PurchaseError)
				{
					// An already owned item triggers register-and-restore instead of an error
					// message; that path can itself end in HandleException again.
					case PurchaseError.AlreadyOwned:
						await RegisterAndRestorePurchases();
						return;
					case PurchaseError.AppStoreUnavailable:
						messageDialog = Localized.Billing.Android.AppStoreUnavailable;
						break;
					case PurchaseError.BillingUnavailable:
						messageDialog = Localized.Billing.Android.BillingUnavailable;
						break;
					case PurchaseError.DeveloperError:
					case PurchaseError.GeneralError:
					case PurchaseError.ServiceUnavailable:
						messageDialog = Localized.Billing.Android.UnknownError;
						break;
					case PurchaseError.ItemUnavailable:
					case PurchaseError.InvalidProduct:
						messageDialog = Localized.Billing.Android.UnavailableProduct;
						break;
					case PurchaseError.NotOwned:
						messageDialog = Localized.Billing.Android.NotOwned;
						break;
					case PurchaseError.PaymentInvalid:
						messageDialog = Localized.Billing.Android.PaymentInvalid;
						break;
					case PurchaseError.PaymentNotAllowed:
						messageDialog = Localized.Billing.Android.PaymentNotAllowed;
						break;
					case PurchaseError.ProductRequestFailed:
						messageDialog = Localized.Billing.Android.ErrorQuerying;
						break;
					case PurchaseError.RestoreFailed:
						messageDialog = Localized.Billing.Android.RestoreError;
						break;
					// A user cancellation returns without calling onErrorAction; error codes not
					// listed here leave the message empty and still reach the callback.
					case PurchaseError.UserCancelled:
						return;
				}
			}
			else
			{
				messageDialog = exception.Message;
			}

			onErrorAction?.Invoke(messageDialog);
		}

		/// <summary>
		/// Shows a one-button dialog; the error title is left empty when error is false.
		/// </summary>
		private void ShowDialog(string message, bool error = true)
		{
			var dialog = new Core.Sources.Widgets.CustomFontDialog(mActivity);
			dialog.SetDialogTitle(error ? Localized.Billing.Android.Error : string.Empty);
			dialog.SetDialogMessage(message);
			dialog.SetNegativeButton(CommonResources.ButtonText.Ok, null);
			dialog.Show();
		}
		#endregion
		
		#region Nested Class 

		/// <summary>
		/// Passed to onBuyAction; BuyProduct fills Data with the transaction date text and leaves
		/// Signature null.
		/// </summary>
		public class PurchaseResponse
		{
			public PurchaseResponse(InAppBillingPurchase purchase, string data, string signature)
			{
				Purchase = purchase;
				Data = data;
				Signature = signature;
			}
            
			public InAppBillingPurchase Purchase { get; set;}
			public string Data { get; set;}
			public string Signature { get; set;}
		}
		
		/// <summary>
		/// Pairs a success and an error callback, logging each call under Tag before invoking it.
		/// </summary>
		public class ResponseAction<T>
		{
			Action<T> _successAction;
			Action<string> _errorAction;

			public ResponseAction(Action<T> successAction, Action<string> errorAction)
			{
				_successAction = successAction;
				_errorAction = errorAction;
			}

			public void InvokeSuccess(T resultDataList)
			{
				Log.Debug(Tag, "### Success Invoked:" + resultDataList?.ToString());
				_successAction?.Invoke(resultDataList);
			}

			public void InvokeError(string message)
			{
				Log.Debug(Tag, "### Error Invoked: " + message);
				_errorAction?.Invoke(message);
			}
		}

		#endregion
  }

	internal class CurrencyUtil
	{
		public static string GetFromCurrency(string currencyCodeIso)
		{
			// Keeps the first two characters, so "EUR" gives "EU"; an input shorter than two
			// characters makes Remove throw.
			return currencyCodeIso.Remove(2);
		}
	}
}
