/*
 * Loads one client request by id, finds non-archived properties that match its offer type, city,
 * districts, furnishing and room limits, and sorts them into a within-budget list and a negotiable
 * list by price. Refresh runs from the constructor and from RefreshCommand. Each run opens a new
 * database context, reloads the request, raises change notifications for the request and its
 * summary, clears both lists and refills them. Properties priced outside the widened budget band
 * are dropped, and errors are reported through message boxes.
 */
using System;
using System.Linq;
using System.Windows;
using GaldaTia.Models;

namespace GaldaTia.ViewModels
{
    public class PropertyClientLink
    {
        public Property Property { get; set; }
        public string Role { get; set; }
        public string SaleStatus { get; set; }
    }

    public class ClientRequestMatchesViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        private readonly Window _owner;
        /// <summary>
        /// Refresh reloads the request by this id instead of reusing the passed object, so each
        /// refresh reads the current stored values; a null request yields 0.
        /// </summary>
        private readonly int _requestId;

        public ClientRequest Request { get; private set; }
        public System.Windows.Input.ICommand RefreshCommand { get; }
        public System.Windows.Input.ICommand CloseCommand { get; }

        public string RequestSummary
        {
            get
            {
                // A null request or null Districts makes the lifted comparison false, so the
                // placeholder text is shown.
                string districts = Request?.Districts?.Count > 0
                    ? string.Join("، ", Request.Districts)
                    : "(بدون شرط حي)";
                // The range is shown when either bound is positive, and an unset bound prints as
                // 0, for example min 3 and max 0 gives "3-0".
                string roomsText = Request?.MinRooms > 0 || Request?.MaxRooms > 0
                    ? $"غرف: {Request.MinRooms}-{Request.MaxRooms}"
                    : "(بدون شرط غرف)";

                return $"{Request?.RequestType} | {Request?.City} | {districts} | {Request?.FurnishingStatus} | {roomsText} | ميزانية: {Request?.MinBudget:N0}-{Request?.MaxBudget:N0}";
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<ClientRequestMatchRow> WithinBudget { get; } =
            new System.Collections.ObjectModel.ObservableCollection<ClientRequestMatchRow>();

        public System.Collections.ObjectModel.ObservableCollection<ClientRequestMatchRow> Negotiable { get; } =
            new System.Collections.ObjectModel.ObservableCollection<ClientRequestMatchRow>();

        public ClientRequestMatchesViewModel(ClientRequest request, Window owner)
        {
            _owner = owner;
            _requestId = request?.Id ?? 0;
            Request = request;
            RefreshCommand = new RelayCommand(_ => Refresh());
            CloseCommand = new RelayCommand(_ => { _owner?.Close(); });

            // Refresh runs inside the constructor, so the lists are filled, and any warning
            // dialogs appear, before the window binds to this object.
            Refresh();
        }

        private void Refresh()
        {
            try
            {
                using var ctx = new SyrotroDbContext();

                // Reload the request inside this context
                var req = ctx.ClientRequests.FirstOrDefault(r => r.Id == _requestId);
                // Returning here happens before the lists are cleared, so the results of an
                // earlier refresh stay visible.
                if (req == null)
                {
                    MessageBox.Show("تعذر العثور على الطلب.", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                Request = req;
                OnPropertyChanged(nameof(Request));
                OnPropertyChanged(nameof(RequestSummary));

                // The lists are cleared before the city check, so a request without a city leaves
                // both lists empty.
                WithinBudget.Clear();
                Negotiable.Clear();

                // Required: city
                if (string.IsNullOrWhiteSpace(req.City))
                {
                    MessageBox.Show("المدينة إلزامية في الطلب.", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Filter OfferType by request type
                string desiredOfferType = MapRequestTypeToOfferType(req.RequestType);

                // Each Where below adds one more condition, and the query only runs at the ToList
                // call.
                var query = ctx.Properties.Where(p => !p.IsArchived);

                // An unrecognised request type maps to an empty string, which leaves offer type
                // unfiltered.
                if (!string.IsNullOrWhiteSpace(desiredOfferType))
                    query = query.Where(p => p.OfferType == desiredOfferType);

                // City is a substring match, and a property with a null city is treated as empty
                // text, so it never matches.
                query = query.Where(p => (p.City ?? "").Contains(req.City));

                var districts = req.Districts;
                // A property passes if its district contains any one of the requested districts.
                if (districts.Count > 0)
                {
                    query = query.Where(p => districts.Any(d => (p.District ?? "").Contains(d)));
                }

                // "كلاهما" = مفروش أو غير مفروش: لا يُصفّى
                if (!string.IsNullOrWhiteSpace(req.FurnishingStatus) && req.FurnishingStatus.Trim() != "كلاهما")
                    query = query.Where(p => (p.FurnishingStatus ?? "").Trim() == req.FurnishingStatus.Trim());

                // A room bound of zero or less means that side is unlimited.
                if (req.MinRooms > 0)
                    query = query.Where(p => p.RoomsCount >= req.MinRooms);
                if (req.MaxRooms > 0)
                    query = query.Where(p => p.RoomsCount <= req.MaxRooms);

                var candidates = query.ToList();

                // Rows categorised as Rejected are added to neither list.
                foreach (var p in candidates)
                {
                    var row = BuildMatchRow(p, req);
                    if (row.Category == ClientRequestMatchCategory.WithinBudget) WithinBudget.Add(row);
                    else if (row.Category == ClientRequestMatchCategory.Negotiable) Negotiable.Add(row);
                }

                // Sort by budget distance ascending (closest first)
                SortInPlace(WithinBudget);
                SortInPlace(Negotiable);
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطأ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The collection is rebuilt from a sorted copy. OrderBy is stable, and every within-budget
        /// row has distance 0, so that list keeps query order.
        /// </summary>
        private static void SortInPlace(System.Collections.ObjectModel.ObservableCollection<ClientRequestMatchRow> list)
        {
            var ordered = list.OrderBy(r => r.BudgetDistancePctAbs).ToList();
            list.Clear();
            foreach (var row in ordered) list.Add(row);
        }

        /// <summary>
        /// A purchase request matches sale listings and a rent request matches rent listings. Any
        /// other value returns empty, which means no filter.
        /// </summary>
        private static string MapRequestTypeToOfferType(string requestType)
        {
            if (string.IsNullOrWhiteSpace(requestType)) return "";
            requestType = requestType.Trim();
            if (requestType == "شراء") return "بيع";
            if (requestType == "إيجار") return "إيجار";
            return "";
        }

        private static ClientRequestMatchRow BuildMatchRow(Property p, ClientRequest req)
        {
            decimal price = p.Price;
            decimal min = req.MinBudget;
            decimal max = req.MaxBudget;

            // With no maximum set, any price at or above the minimum counts as within budget. A
            // price below the minimum falls through and is rejected, because the negotiable
            // ceiling of max times 1.2 is then zero or less.
            if (max <= 0 && price >= min)
            {
                return new ClientRequestMatchRow(p, ClientRequestMatchCategory.WithinBudget, "لا يوجد حد أقصى محدد")
                {
                    BudgetDistancePctAbs = 0
                };
            }

            bool within = price >= min && price <= max;
            if (within)
            {
                return new ClientRequestMatchRow(p, ClientRequestMatchCategory.WithinBudget, "ضمن الميزانية")
                {
                    BudgetDistancePctAbs = PercentDistanceToRange(price, min, max)
                };
            }

            // The budget is widened by 20% on each side. For min 100000 and max 200000 the band is
            // 80000 to 240000, so a price of 220000 is negotiable with the reason "10% above the
            // maximum".
            decimal negMin = min > 0 ? min * 0.80m : 0;
            decimal negMax = max * 1.20m;
            bool negotiable = price >= negMin && price <= negMax;

            if (negotiable)
            {
                string reason = price > max
                    ? $"أعلى من الحد الأقصى بـ {Pct((price - max) / max):0.#}%"
                    : min > 0
                        ? $"أقل من الحد الأدنى بـ {Pct((min - price) / min):0.#}%"
                        : "أقل من المتوقع";

                return new ClientRequestMatchRow(p, ClientRequestMatchCategory.Negotiable, reason)
                {
                    BudgetDistancePctAbs = PercentDistanceToRange(price, min, max)
                };
            }

            // A rejected row carries a distance of 999, and Refresh discards it.
            return new ClientRequestMatchRow(p, ClientRequestMatchCategory.Rejected, "خارج نطاق ±20%")
            {
                BudgetDistancePctAbs = 999
            };
        }

        /// <summary>
        /// Returns 0 when no maximum is set or the value is inside the range. Otherwise it returns
        /// the percentage gap to the nearer bound, for example a price of 90000 against a minimum
        /// of 100000 gives 10.
        /// </summary>
        private static double PercentDistanceToRange(decimal value, decimal min, decimal max)
        {
            if (max <= 0) return 0;
            if (value < min && min > 0) return (double)Pct((min - value) / min);
            if (value > max) return (double)Pct((value - max) / max);
            return 0;
        }

        /// <summary>
        /// Turns a ratio into a percentage, for example 0.1 becomes 10.
        /// </summary>
        private static decimal Pct(decimal ratio)
        {
            return ratio * 100m;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
    }

    public class ClientRequestMatchRow
    {
        public Property Property { get; }
        public ClientRequestMatchCategory Category { get; }
        public string Reason { get; }
        /// <summary>
        /// This setter exists so BuildMatchRow can set the value in an object initializer after
        /// construction.
        /// </summary>
        public double BudgetDistancePctAbs { get; set; }

        public string PriceText => $"{Property?.Price:N0} ر.س";
        /// <summary>
        /// A null property gives " - ", because string concatenation treats null as empty.
        /// </summary>
        public string LocationText => (Property?.City + " - " + Property?.District);

        public ClientRequestMatchRow(Property property, ClientRequestMatchCategory category, string reason)
        {
            Property = property;
            Category = category;
            Reason = reason;
        }
    }

    public enum ClientRequestMatchCategory { WithinBudget, Negotiable, Rejected }
}
