/*
 * Shows an assistant's detail screen: a header that shrinks as content scrolls, a tab strip, and
 * below it either an embedded settings view for the info tab or one shared table that shows media
 * in three-column rows, files, links and audio as single rows, or scheduled tasks.
 * AssistantDetailController owns the data and paging, and it gets a reference to this view
 * controller through vc. The table reads only the local snapshots renderedSharedItems and
 * renderedTasks, which are replaced and reloaded only when item ids change. Thumbnails and link
 * previews for the first twelve items are prefetched through capped, cancellable request maps that
 * are cleared whenever the list is replaced or the width changes.
 */
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Windows.Foundation;
using Windows.UI;
using Windows.UI.ViewManagement;
namespace IxvoTia
{
	public class AssistantDetailViewController : DMViewController, AETableViewDataSource, AETableViewDelegate
	{
		public readonly AssistantDetailController controller;
		/// <summary>
		/// The titles follow enum order, and the selected index is later cast back to
		/// AssistantDetailTab, so each tab's position must equal its enum value.
		/// </summary>
		private readonly AssistantDetailTabControl tabs;
		private readonly AssistantDetailOverView overView;
		/// <summary>
		/// A single table serves every tab except info; each data source method branches on
		/// selectedTab.
		/// </summary>
		private readonly AETableView collectionView = new AETableView(AETableView.Style.plain);
		private readonly AEView emptyStateView = new AEView
		{
			Background = null
		};
		private readonly ImageView emptyImageView = new ImageView
		{
			contentMode = ImageView.ContentMode.scaleAspectFit
		};
		private readonly Label emptyTitleLabel = new Label();
		private readonly Label emptyMessageLabel = new Label
		{
			numberOfLines = 0
		};
		private readonly SpinnerView spinner = new SpinnerView(SpinnerView.Size.medium);
		private readonly AEButton retryButton = AEButtonMitra.mitraGlass(DaltaliaGlassStyle.regular);
		/// <summary>
		/// Floats at the bottom of the screen when some items are already shown but a later page
		/// failed, while retryButton sits inside the empty state.
		/// </summary>
		private readonly AEButton backfillRetryButton = AEButtonMitra.mitraGlass(DaltaliaGlassStyle.regular);
		/// <summary>
		/// Stays null if the assistant is unknown when setupSubviews runs, and then the info tab
		/// shows no content.
		/// </summary>
		private AssistantViewController? infoViewController;
		private AssistantDetailTab selectedTab = AssistantDetailTab.info;
		/// <summary>
		/// Saved scroll offset per tab; a tab never visited reads as 0 through GetValueOrDefault.
		/// </summary>
		private readonly Dictionary<AssistantDetailTab, double> contentOffsets = new Dictionary<AssistantDetailTab, double>();
		private List<AssistantSharedItem> renderedSharedItems = new List<AssistantSharedItem>();
		private List<Schedule> renderedTasks = new List<Schedule>();
		/// <summary>
		/// In-flight prefetches keyed by thumbnail cache key; each completion removes its entry,
		/// and the map is capped at 24 entries.
		/// </summary>
		private readonly Dictionary<string, AssistantMediaThumbnailLoader.Request> mediaPrefetchRequests = new Dictionary<string, AssistantMediaThumbnailLoader.Request>();
		private readonly Dictionary<string, AssistantLinkPreviewLoader.Request> linkPrefetchRequests = new Dictionary<string, AssistantLinkPreviewLoader.Request>();
		/// <summary>
		/// These sets stop repeated warm-up of one URL; document URLs are removed again when no
		/// thumbnail comes back, so they can be retried, but audio URLs stay.
		/// </summary>
		private readonly HashSet<string> warmedAudioURLs = new HashSet<string>();
		private readonly HashSet<string> warmedDocumentURLs = new HashSet<string>();
		private static double headerHeight => Screen.s(200d);
		/// <summary>
		/// Starts at -1 so that the first layout always counts as a width change and triggers
		/// warming.
		/// </summary>
		private double lastCollectionWidth = -1d;
		public AssistantDetailViewController(string assistantId)
		{
			controller = new AssistantDetailController(assistantId);
			tabs = new AssistantDetailTabControl(Enum.GetValues<AssistantDetailTab>().Select((AssistantDetailTab tab) => tab.title)
				.ToList());
			overView = new AssistantDetailOverView(tabs);
			controller.vc = this;
		}
		public void reloadDetail()
		{
			// Falls back to the localized "Mitra" when the name is missing or only whitespace, the
			// same rule as assistantDisplayName.
			string assistantName = controller.assistant?.name.Trim() ?? "";
			overView.load((assistantName.Length == 0) ? "Mitra".localized : assistantName, controller.assistant?.avatar ?? "");
			reloadSharedItems();
			updateEmptyState();
		}
		public void reloadSharedItems()
		{
			// Tasks come from the schedules flow through reloadTasks, so shared-item updates are
			// ignored while the tasks tab is shown.
			if (selectedTab != AssistantDetailTab.tasks)
			{
				apply(controller.items(selectedTab));
				continueLoadingIfNeeded();
			}
		}
		private void continueLoadingIfNeeded()
		{
			// Deferred to the main queue so the check runs after the current update. When a page's
			// rows do not fill the table height, no scroll can reach the bottom, so the next page
			// is requested here instead.
			DispatchQueue.main.async(delegate
			{
				if (selectedTab != AssistantDetailTab.info && selectedTab != AssistantDetailTab.tasks && controller.hasMore && !controller.isLoading && listContentHeight < collectionView.height)
				{
					controller.loadMore();
				}
			});
		}
		private void loadMoreIfNearBottom()
		{
			// Loads more once less than one screen of content remains below the visible area.
			// Example: content 2000, header 200, offset 900, height 800 gives 2000+200-900-800 =
			// 500, which is below 800, so loadMore is called.
			if (selectedTab != AssistantDetailTab.tasks && listContentHeight + headerHeight - collectionView.contentOffset - collectionView.height < collectionView.height)
			{
				controller.loadMore();
			}
		}
		private void apply(List<AssistantSharedItem> newItems)
		{
			// An identical id sequence skips the reload; only geometry and the empty state are
			// refreshed.
			if (!newItems.Select((AssistantSharedItem item) => item.id).SequenceEqual(renderedSharedItems.Select((AssistantSharedItem item) => item.id)))
			{
				// A longer list that starts with the old ids is treated as an appended page and
				// keeps its running prefetches. Example: old [a,b] to new [a,b,c] keeps them; old
				// [a,b] to new [b,c] cancels them.
				if (!(newItems.Count > renderedSharedItems.Count && newItems.Take(renderedSharedItems.Count).Select((AssistantSharedItem item) => item.id)
					.SequenceEqual(renderedSharedItems.Select((AssistantSharedItem item) => item.id))))
				{
					cancelPrefetchRequests();
				}
				// Only the first twelve items are warmed, and the key and cache checks in warm
				// skip those already requested.
				warmInitialItems(newItems);
				renderedSharedItems = newItems;
				collectionView.reloadData();
			}
			refreshScrollGeometry();
			updateEmptyState();
		}
		/// <summary>
		/// Three columns across the width minus 38 scaled units of spacing, floored. Example: width
		/// 400 with a scale of 1 gives (400-38)/3 = 120.67, so 120.
		/// </summary>
		private double mediaCellSide => Math.Floor((collectionView.width - Units.s(38d)) / 3.0);
		/// <summary>
		/// The requested size is at least 128 units. The cache key includes this size, so a width
		/// change produces different keys.
		/// </summary>
		private Size mediaThumbnailSize => new Size(Math.Max(mediaCellSide, Units.s(128d)), Math.Max(mediaCellSide, Units.s(128d)));
		private void warmInitialItems(List<AssistantSharedItem> items)
		{
			foreach (AssistantSharedItem item in items.Take(12))
			{
				warm(item);
			}
		}
		private void warm(AssistantSharedItem item)
		{
			switch (item.kind)
			{
			case AssistantSharedItem.Kind.photo:
			case AssistantSharedItem.Kind.video:
			{
				// Before the first layout the width is 0 and the size would be wrong, so warming
				// is skipped; layoutSubviews warms again once a width exists.
				if (collectionView.width <= 0.0)
				{
					break;
				}
				AssistantMediaThumbnailLoader.Kind kind = ((item.kind == AssistantSharedItem.Kind.photo) ? AssistantMediaThumbnailLoader.Kind.photo : AssistantMediaThumbnailLoader.Kind.video);
				string key = AssistantMediaThumbnailLoader.shared.cacheKey(item.url, kind, mediaThumbnailSize, Screen.scale);
				// Nothing is requested when the same key is already in flight or the image is
				// already cached.
				if (!mediaPrefetchRequests.ContainsKey(key) && AssistantMediaThumbnailLoader.shared.cachedImage(item.url, kind, mediaThumbnailSize, Screen.scale) == null)
				{
					// At 24 in-flight requests, the first key the dictionary enumerates is
					// cancelled and dropped to make room.
					if (mediaPrefetchRequests.Count >= 24 && mediaPrefetchRequests.Keys.FirstOrDefault() is string firstKey)
					{
						mediaPrefetchRequests[firstKey].cancel();
						mediaPrefetchRequests.Remove(firstKey);
					}
					// The completion removes the entry under the key the loader reports, whatever
					// the image result, so the map holds only pending work.
					mediaPrefetchRequests[key] = AssistantMediaThumbnailLoader.shared.load(item.url, kind, mediaThumbnailSize, Screen.scale, delegate(string loadedKey, Image? _)
					{
						mediaPrefetchRequests.Remove(loadedKey);
					});
				}
				break;
			}
			case AssistantSharedItem.Kind.link:
			{
				string linkKey = item.url.OriginalString;
				if (!linkPrefetchRequests.ContainsKey(linkKey) && AssistantLinkPreviewLoader.shared.cachedPreview(item.url) == null)
				{
					// Link previews use the same eviction with a cap of 16, keyed by the URL's
					// original string.
					if (linkPrefetchRequests.Count >= 16 && linkPrefetchRequests.Keys.FirstOrDefault() is string firstLinkKey)
					{
						linkPrefetchRequests[firstLinkKey].cancel();
						linkPrefetchRequests.Remove(firstLinkKey);
					}
					linkPrefetchRequests[linkKey] = AssistantLinkPreviewLoader.shared.load(item.url, delegate(string loadedKey, AssistantLinkPreview? _)
					{
						linkPrefetchRequests.Remove(loadedKey);
					});
				}
				break;
			}
			case AssistantSharedItem.Kind.audio:
				// HashSet.Add returns false for a URL already present, so each audio URL is
				// resolved at most once per controller; the result is discarded, because only the
				// warm-up is wanted.
				if (warmedAudioURLs.Add(item.url.OriginalString))
				{
					Attachment.resolveURL(item.url.OriginalString, delegate
					{
					});
				}
				break;
			default:
			{
				string documentURL = item.url.OriginalString;
				// Each document URL is started once; a null image removes it again so a later warm
				// can retry.
				if (!warmedDocumentURLs.Add(documentURL))
				{
					break;
				}
				AttachmentThumbnailLoader.shared.loadThumbnail(item.url, new Size?(new Size(Units.s(96d), Units.s(96d))), delegate(Image? image)
				{
					if (image == null)
					{
						warmedDocumentURLs.Remove(documentURL);
					}
				});
				break;
			}
			}
		}
		private void cancelPrefetchRequests()
		{
			// The values are copied first so the loop does not enumerate a dictionary that a
			// cancellation callback could change.
			foreach (AssistantMediaThumbnailLoader.Request item in mediaPrefetchRequests.Values.ToList())
			{
				item.cancel();
			}
			mediaPrefetchRequests.Clear();
			foreach (AssistantLinkPreviewLoader.Request linkRequest in linkPrefetchRequests.Values.ToList())
			{
				linkRequest.cancel();
			}
			linkPrefetchRequests.Clear();
		}
		private void select(AssistantDetailTab tab)
		{
			// The tab control is updated even when the tab is unchanged, which keeps a
			// programmatic call and the control's display in step.
			tabs.setSelectedIndex((int)tab, animated: false);
			if (tab == selectedTab)
			{
				return;
			}
			cancelPrefetchRequests();
			// The outgoing tab's offset must be saved before selectedTab changes; otherwise it
			// would be stored under the new tab.
			contentOffsets[selectedTab] = ((selectedTab == AssistantDetailTab.info) ? (infoViewController?.tableView.contentOffset ?? 0.0) : collectionView.contentOffset);
			selectedTab = tab;
			if (infoViewController != null)
			{
				infoViewController.view.isHidden = tab != AssistantDetailTab.info;
			}
			collectionView.isHidden = tab == AssistantDetailTab.info;
			double offset = contentOffsets.GetValueOrDefault(tab);
			// The info tab keeps its own table, so only its offset is restored and the shared
			// table is not reloaded.
			if (tab == AssistantDetailTab.info)
			{
				infoViewController?.tableView.setContentOffset(offset, animated: false);
				updateHeaderMorph();
				updateEmptyState();
				return;
			}
			// The snapshots are set directly instead of through apply, so the table always reloads
			// for the new tab even when ids match.
			renderedSharedItems = controller.items(tab);
			renderedTasks = ((tab == AssistantDetailTab.tasks) ? controller.tasks() : new List<Schedule>());
			warmInitialItems(renderedSharedItems);
			collectionView.reloadData();
			// Insets are set before the offset is restored, so the restored position is measured
			// against the current header and footer space.
			refreshScrollGeometry();
			collectionView.setContentOffset(offset, animated: false);
			updateEmptyState();
			continueLoadingIfNeeded();
		}
		private void refreshScrollGeometry()
		{
			// Extra bottom space is reserved for backfillRetryButton only when items are shown and
			// the last load failed.
			bool footer = selectedTab != AssistantDetailTab.tasks && renderedSharedItems.Count > 0 && controller.loadFailed;
			collectionView.contentInsetTop = headerHeight + Units.s(12d);
			collectionView.contentInsetBottom = safeAreaInsets.bottom + Units.s(24d) + (footer ? Units.s(68d) : 0.0);
			if (infoViewController != null)
			{
				infoViewController.tableView.contentInsetTop = headerHeight;
				infoViewController.tableView.contentInsetBottom = safeAreaInsets.bottom;
			}
			updateHeaderMorph();
		}
		/// <summary>
		/// Estimates the total row height for paging decisions; it must match heightForRow.
		/// Example: 7 media items make (7+2)/3 = 3 rows.
		/// </summary>
		private double listContentHeight
		{
			get
			{
				switch (selectedTab)
				{
				case AssistantDetailTab.media:
					return ((renderedSharedItems.Count + 2) / 3) * (mediaCellSide + Units.s(3d));
				case AssistantDetailTab.tasks:
					return renderedTasks.Count * taskRowHeight;
				default:
					return renderedSharedItems.Sum((AssistantSharedItem item) => rowHeight(item));
				}
			}
		}
		private static double taskRowHeight => Screen.s(84d) + Screen.s(10d);
		/// <summary>
		/// Each height includes 10 scaled units of spacing between rows.
		/// </summary>
		private static double rowHeight(AssistantSharedItem item)
		{
			return item.kind switch
			{
				AssistantSharedItem.Kind.audio => Screen.s(98d) + Screen.s(10d), 
				AssistantSharedItem.Kind.link => Screen.s(92d) + Screen.s(10d), 
				_ => Screen.s(78d) + Screen.s(10d), 
			};
		}
		private void updateHeaderMorph()
		{
			double y = ((selectedTab != AssistantDetailTab.info) ? collectionView.contentOffset : (infoViewController?.tableView.contentOffset ?? 0.0));
			// The header morph moves from 0 to 1 over the first 24 units of scroll. Example: 12
			// units gives 0.5; negative offsets clamp to 0.
			overView.morph(Math.Clamp(y / Units.s(24d), 0.0, 1.0));
			if (!emptyStateView.isHidden)
			{
				layoutEmptyState();
			}
		}
		private void layoutEmptyState()
		{
			// Fills the area between the header and the bottom safe area; the spinner is centered
			// within it.
			emptyStateView.topLeft(0.0, headerHeight, base.view.width, base.view.height - headerHeight - safeAreaInsets.bottom);
			emptyImageView.top(0.0, Units.s(64d), Units.s(40d), Units.s(40d));
			emptyTitleLabel.top(0.0, emptyImageView.bottomEdge + Units.s(16d), emptyStateView.width - Units.s(48d), Units.s(22d));
			emptyMessageLabel.top(0.0, emptyTitleLabel.bottomEdge + Units.s(8d), emptyStateView.width - Units.s(64d), Units.s(44d));
			retryButton.top(0.0, emptyMessageLabel.bottomEdge + Units.s(16d), Units.s(132d), Units.s(44d));
			spinner.center(0.0, 0.0, Units.s(24d), Units.s(24d));
		}
		/// <summary>
		/// The info tab hides the empty state, tasks use their own rules, and shared-item tabs
		/// switch among loading, failure and empty messages.
		/// </summary>
		private void updateEmptyState()
		{
			if (selectedTab == AssistantDetailTab.info)
			{
				emptyStateView.isHidden = true;
				backfillRetryButton.isHidden = true;
				spinner.stopAnimating();
				return;
			}
			if (selectedTab == AssistantDetailTab.tasks)
			{
				updateTasksEmptyState();
				return;
			}
			bool loading = controller.isLoading;
			bool isEmpty = renderedSharedItems.Count == 0;
			// The floating retry appears only when items exist and loading failed; with no items,
			// the retry inside the empty state is used instead.
			backfillRetryButton.isHidden = isEmpty || !controller.loadFailed;
			emptyStateView.isHidden = !isEmpty;
			if (isEmpty)
			{
				layoutEmptyState();
			}
			// While loading, only the spinner shows, and the image, texts and retry button are
			// hidden.
			spinner.isHidden = !loading;
			emptyImageView.isHidden = loading;
			emptyTitleLabel.isHidden = loading;
			emptyMessageLabel.isHidden = loading;
			retryButton.isHidden = loading || !controller.loadFailed;
			if (loading)
			{
				spinner.startAnimating();
			}
			else
			{
				spinner.stopAnimating();
			}
			// Texts are set only for an empty, settled list; when items exist the whole view is
			// hidden anyway.
			if (!isEmpty || loading)
			{
				return;
			}
			if (controller.loadFailed)
			{
				emptyImageView.image = Image.named("GlobeBlocked")?.withRenderingMode(true);
				emptyTitleLabel.text = "Couldn't load shared items".localized;
				emptyMessageLabel.text = "Check your connection, then try again.".localized;
				return;
			}
			string name = assistantDisplayName;
			if (selectedTab == AssistantDetailTab.media)
			{
				emptyImageView.image = Image.named("Photo")?.withRenderingMode(true);
				emptyTitleLabel.text = "No media shared yet".localized;
				emptyMessageLabel.text = "Photos and videos you and %@ share will appear here.".localized.format(name);
			}
			else
			{
				emptyImageView.image = Image.named("Folder")?.withRenderingMode(true);
				emptyTitleLabel.text = "No files shared yet".localized;
				emptyMessageLabel.text = "Files and links you and %@ share will appear here.".localized.format(name);
			}
		}
		private string assistantDisplayName
		{
			get
			{
				string name = controller.assistant?.name.Trim() ?? "";
				if (name.Length == 0)
				{
					return "Mitra".localized;
				}
				return name;
			}
		}
		private void updateTasksEmptyState()
		{
			// Tasks have no loading or failure state here, so the spinner and both retry buttons
			// are always hidden.
			bool isEmpty = renderedTasks.Count == 0;
			backfillRetryButton.isHidden = true;
			emptyStateView.isHidden = !isEmpty;
			spinner.stopAnimating();
			spinner.isHidden = true;
			retryButton.isHidden = true;
			emptyImageView.isHidden = false;
			emptyTitleLabel.isHidden = false;
			emptyMessageLabel.isHidden = false;
			if (isEmpty)
			{
				layoutEmptyState();
				emptyImageView.image = Image.named("Target")?.withRenderingMode(true);
				emptyTitleLabel.text = "No tasks yet".localized;
				emptyMessageLabel.text = "%@'s scheduled and recurring tasks will appear here.".localized.format(assistantDisplayName);
			}
		}
		private void reloadTasks()
		{
			if (selectedTab == AssistantDetailTab.tasks)
			{
				List<Schedule> tasks = controller.tasks();
				// Tasks are compared by id and update time in milliseconds, so an edit to an
				// existing task also triggers a reload.
				if (!tasks.Select((Schedule task) => (task.iden, task.updatedAt.millis)).SequenceEqual(renderedTasks.Select((Schedule task) => (task.iden, task.updatedAt.millis))))
				{
					renderedTasks = tasks;
					collectionView.reloadData();
					refreshScrollGeometry();
					updateEmptyState();
				}
			}
		}
		private void openTask(Schedule task)
		{
			AENavigationController navigationController = base.navigationController;
			if (navigationController != null)
			{
				navigationController.pushViewController(new CallViewController
				{
					call = task
				}, new UISettings().AnimationsEnabled);
			}
		}
		private Menu taskMenu(Schedule task)
		{
			Menu menu = new Menu();
			menu.add("Delete".localized, delegate
			{
				// Deletion needs confirmation; only the destructive action calls
				// controller.delete.
				new Alert(null, "Are you sure you want to delete this task \"%@\"? This cannot be undone.".localized.format(task.taskTitle)).addAction("Cancel".localized, Alert.ActionStyle.cancel).addAction("Delete".localized, Alert.ActionStyle.destructive, delegate
				{
					controller.delete(task);
				})
					.present(this);
			}, "\ue74d");
			return menu;
		}
		private void retryTapped()
		{
			controller.reloadSharedItems();
		}
		private void presentPhoto(AssistantSharedItem item, UIElement sourceView)
		{
			// The viewer pages through photos only, so the index comes from the filtered list.
			// Presentation needs a current window and a XamlRoot to compute the source frame for
			// the entry animation; without them nothing is shown.
			List<AssistantSharedItem> photos = renderedSharedItems.Where((AssistantSharedItem shared) => shared.kind == AssistantSharedItem.Kind.photo).ToList();
			int selectedIndex = photos.IndexOf(item);
			AEWindow window;
			Rect sourceFrame;
			if (selectedIndex >= 0 && (window = AEWindow.current) != null && sourceView.XamlRoot != null)
			{
				sourceFrame = sourceView.TransformToVisual(window).TransformBounds(new Rect(0.0, 0.0, sourceView.width, sourceView.height));
				ImageViewerViewController imageViewerViewController = new ImageViewerViewController(photos.Select((AssistantSharedItem photo) => photo.url).ToList(), selectedIndex, sourceFrame, sourceView);
				present(imageViewerViewController, animated: false, imageViewerViewController.setupEntryAnimation);
			}
		}
		private void presentVideo(AssistantSharedItem item)
		{
			// The URL is resolved first, and the player is presented on the main queue because the
			// callback may come from elsewhere.
			Attachment.resolveURL(item.url.OriginalString, delegate(Uri url)
			{
				DispatchQueue.main.async(delegate
				{
					AEViewController presentedViewController = new PlayerViewController(url)
					{
						modalPresentationStyle = ModalPresentationStyle.pageSheet
					};
					present(presentedViewController);
				});
			});
		}
		private void selected(AssistantSharedItem item, UIElement cell)
		{
			switch (item.kind)
			{
			case AssistantSharedItem.Kind.photo:
				// A media row cell offers its preview view as the zoom source; other cells are
				// used as they are.
				presentPhoto(item, (cell as AssistantMediaCell)?.previewView ?? cell);
				break;
			case AssistantSharedItem.Kind.video:
				presentVideo(item);
				break;
			case AssistantSharedItem.Kind.link:
				MitraWebPresenter.open(item.url, cell);
				break;
			case AssistantSharedItem.Kind.document:
			{
				// As with photos, documents open as a list paged from the tapped document's
				// position among documents only.
				List<AssistantSharedItem> documents = renderedSharedItems.Where((AssistantSharedItem shared) => shared.kind == AssistantSharedItem.Kind.document).ToList();
				AttachmentPreview.present(documents.Select((AssistantSharedItem document) => document.url).ToList(), documents.IndexOf(item));
				break;
			}
			// Audio taps do nothing here.
			case AssistantSharedItem.Kind.audio:
				break;
			}
		}
		public override void setupSubviews()
		{
			base.setupSubviews();
			base.navigationItem.title = null;
			// A close button appears only when this screen is the root of its navigation stack, in
			// which case it dismisses the whole navigation controller.
			if (base.navigationController?.viewControllers.FirstOrDefault() == this)
			{
				base.navigationItem.leftBarButtonItem = new BarButtonItem(null, null, "\ue711", BarButtonItem.Style.plain, delegate
				{
					base.navigationController?.dismiss();
				})
				{
					accessibilityLabel = "Close".localized
				};
			}
			tabs.onSelectionChanged = delegate(int index)
			{
				// Indexes outside the enum range are ignored rather than cast to an undefined tab.
				if (index >= 0 && index < Enum.GetValues<AssistantDetailTab>().Length)
				{
					select((AssistantDetailTab)index);
				}
			};
			collectionView.Background = null;
			collectionView.dataSource = this;
			collectionView.@delegate = this;
			collectionView.separatorColor = Color.clear;
			collectionView.selectionColor = Color.clear;
			collectionView.isHidden = selectedTab == AssistantDetailTab.info;
			base.view.addSubview(collectionView);
			// The subscription is tied to the view controller's scope, and every schedules change
			// rechecks the tasks list.
			Observers.schedules.schedulesFlow.sink(base.scope, delegate
			{
				reloadTasks();
			});
			// The info child exists only if the assistant is already known here. Its saves update
			// the shared assistant store and then refresh this controller's copy.
			Assistant? assistant = controller.assistant;
			if (assistant != null)
			{
				AssistantViewController child = new AssistantViewController(assistant.raw)
				{
					showsHeader = false
				};
				child.onSave = delegate(AssistantStruct draft)
				{
					Observers.assistants.update(draft);
					controller.refreshAssistant();
				};
				child.onScroll = delegate
				{
					// The child scrolls even when hidden, so header morphing is limited to when
					// the info tab is active.
					if (selectedTab == AssistantDetailTab.info)
					{
						updateHeaderMorph();
					}
				};
				addChild(child);
				base.view.addSubview(child.view);
				infoViewController = child;
			}
			emptyStateView.addSubview(emptyImageView);
			emptyStateView.addSubview(emptyTitleLabel);
			emptyStateView.addSubview(emptyMessageLabel);
			spinner.hidesWhenStopped = true;
			spinner.IsHitTestVisible = false;
			AutomationProperties.SetName(spinner, "Loading shared items".localized);
			emptyStateView.addSubview(spinner);
			retryButton.title = "Try Again".localized;
			retryButton.addAction(retryTapped);
			emptyStateView.addSubview(retryButton);
			// The order sets stacking: the empty state sits above the lists, the header above it,
			// and the floating retry button on top.
			base.view.addSubview(emptyStateView);
			base.view.addSubview(overView);
			backfillRetryButton.title = "Try Again".localized;
			backfillRetryButton.addAction(retryTapped);
			backfillRetryButton.isHidden = true;
			base.view.addSubview(backfillRetryButton);
			// Starts the first assistant refresh and shared-item load; viewWillAppear repeats both
			// on each appearance.
			controller.refreshAssistant();
			controller.loadSharedItemsIfNeeded();
		}
		public override void colorSubviews()
		{
			base.colorSubviews();
			base.view.backgroundColor = Theme.backMain;
			overView.colorSubviews();
			emptyImageView.tintColor = Theme.textSubtle;
			emptyTitleLabel.pen = new Pen(FontDaltalia.medium(17d * Units.S), Theme.textTitle, Alignment.center);
			emptyMessageLabel.pen = new Pen(FontDaltalia.regular(14d * Units.S), Theme.textSubtle, Alignment.center);
			spinner.color = Theme.textTitle;
			AEButton[] obj = new AEButton[2] { retryButton, backfillRetryButton };
			foreach (AEButton eachButton in obj)
			{
				eachButton.pen = new Pen(FontDaltalia.medium(15d * Units.S), Theme.textTitle, Alignment.center);
			}
			// Reloads so that visible cells are rebuilt with the new theme colors.
			collectionView.reloadData();
		}
		public override void layoutSubviews()
		{
			base.layoutSubviews();
			collectionView.topLeft(0.0, 0.0, base.view.width, base.view.height);
			infoViewController?.view.topLeft(0.0, 0.0, base.view.width, base.view.height);
			overView.top(0.0, 0.0, base.view.width, headerHeight);
			backfillRetryButton.bottom(0.0, 0.0 - (safeAreaInsets.bottom + Units.s(12d)), Units.s(132d), Units.s(44d));
			retryButton.radius = Units.s(22d);
			backfillRetryButton.radius = Units.s(22d);
			// The thumbnail size and cache keys depend on the width, so a change beyond half a
			// unit cancels prefetches and warms again at the new size.
			if (Math.Abs(lastCollectionWidth - collectionView.width) > 0.5)
			{
				lastCollectionWidth = collectionView.width;
				cancelPrefetchRequests();
				warmInitialItems(renderedSharedItems);
			}
			refreshScrollGeometry();
		}
		public override void viewWillAppear(bool animated)
		{
			base.viewWillAppear(animated);
			controller.refreshAssistant();
			controller.loadSharedItemsIfNeeded();
		}
		public int numberOfRows(AETableView tableView, int section)
		{
			return selectedTab switch
			{
				AssistantDetailTab.media => (renderedSharedItems.Count + 2) / 3, 
				AssistantDetailTab.tasks => renderedTasks.Count, 
				_ => renderedSharedItems.Count, 
			};
		}
		public UIElement cell(AETableView tableView, IndexPath indexPath)
		{
			if (selectedTab == AssistantDetailTab.tasks)
			{
				Schedule task = renderedTasks[indexPath.row];
				AssistantTaskCell taskCell = tableView.dequeue<AssistantTaskCell>("task", () => new AssistantTaskCell());
				taskCell.load(task);
				taskCell.onSelect = delegate
				{
					openTask(task);
				};
				return taskCell;
			}
			if (selectedTab == AssistantDetailTab.media)
			{
				AssistantMediaRowCell mediaRowCell = tableView.dequeue<AssistantMediaRowCell>("media", () => new AssistantMediaRowCell());
				// Each media row takes a slice of three items; row 2 shows items 6 to 8, and the
				// last row may hold fewer.
				mediaRowCell.load(renderedSharedItems.Skip(indexPath.row * 3).Take(3).ToList(), mediaCellSide, selected);
				return mediaRowCell;
			}
			AssistantSharedItem item = renderedSharedItems[indexPath.row];
			switch (item.kind)
			{
			case AssistantSharedItem.Kind.audio:
			{
				AssistantAudioCell audioCell = tableView.dequeue<AssistantAudioCell>("audio", () => new AssistantAudioCell());
				audioCell.load(item);
				return audioCell;
			}
			case AssistantSharedItem.Kind.link:
			{
				AssistantLinkCell linkCell = tableView.dequeue<AssistantLinkCell>("link", () => new AssistantLinkCell());
				linkCell.load(item);
				linkCell.onSelect = delegate
				{
					selected(item, linkCell);
				};
				return linkCell;
			}
			default:
			{
				AssistantDocumentCell cell = tableView.dequeue<AssistantDocumentCell>("document", () => new AssistantDocumentCell());
				cell.load(item);
				cell.onSelect = delegate
				{
					selected(item, cell);
				};
				return cell;
			}
			}
		}
		public double heightForRow(AETableView tableView, IndexPath indexPath)
		{
			// These heights must stay in step with listContentHeight, which the paging checks rely
			// on.
			return selectedTab switch
			{
				AssistantDetailTab.media => mediaCellSide + Units.s(3d), 
				AssistantDetailTab.tasks => taskRowHeight, 
				_ => rowHeight(renderedSharedItems[indexPath.row]), 
			};
		}
		public bool canSelectRow(AETableView tableView, IndexPath indexPath)
		{
			// Row selection is off; taps reach items through each cell's onSelect instead.
			return false;
		}
		public void didScroll(AETableView tableView)
		{
			updateHeaderMorph();
			loadMoreIfNearBottom();
		}
		public bool longPressRow(AETableView tableView, IndexPath indexPath, UIElement cell)
		{
			// Long press opens the task menu only on the tasks tab, after a bounds check on the
			// row.
			if (selectedTab == AssistantDetailTab.tasks && indexPath.row < renderedTasks.Count)
			{
				taskMenu(renderedTasks[indexPath.row]).present(cell);
				return true;
			}
			return false;
		}
	}
}
