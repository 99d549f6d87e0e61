#region Supporting Namespaces

#region .Net Namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

#endregion

#region Third Party Namespaces

using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

#endregion

#region Unified Namespaces

using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;

#endregion

#endregion


namespace Selrodex.UnifiedClient.ViewModels
{
	/// <summary>
	/// Provides the data context for Supervisor Divisions pages
	/// </summary>
	public partial class DivisionsViewModel : ViewModelBase<DivisionNotificationCode>,
		IDivisionsViewModel
	{
		#region ctor

		/// <summary>
		/// Default constructor
		/// </summary>
		/// <param name="divisionsService">The division service</param>
		/// <param name="appConfigurationService">The application configuration Service</param>
		/// <param name="tenantService">The tenant service</param>
		/// <param name="authService">The authentication service</param>
		/// <param name="mapper">The object mapping service</param>
		public DivisionsViewModel
		(
			IDivisionsService divisionsService,
			IAppConfigurationService appConfigurationService,
			ITenantService tenantService,
			IAuthService authService,
			IMapper mapper
		)
		{
			_divisionsService = divisionsService;
			_appConfigurationService = appConfigurationService;
			_tenantService = tenantService;
			_authService = authService;
			_mapper = mapper;

			this.Bind(vm => vm.User,
			_authService, s => s.User, BindingMode.OneWay);
			_appConfigurationService
				.RegisterPropertyChangedCallback(x => x.IsAppReadAllEnabled, HandleIsAppReadAllEnabledUpdated);
			IsAppReadAllEnabled = _appConfigurationService.IsAppReadAllEnabled;
		}


		#endregion ctor


		#region fields

		private readonly IDivisionsService _divisionsService;
		private readonly IAppConfigurationService _appConfigurationService;
		private readonly ITenantService _tenantService;
		private readonly IAuthService _authService;
		private readonly IMapper _mapper;

		#endregion fields


		#region properties

		/// <summary>
		/// Gets / sets the division collection used by the view.
		/// </summary>
		[ObservableProperty]
		private List<DivisionDM> _divisions = new List<DivisionDM>();

		/// <summary>
		/// Gets / sets the entra groups collection used by the view to import groups from Entra.
		/// </summary>
		[ObservableProperty]
		private List<EntraGroupDM> _entraGroups = new List<EntraGroupDM>();

		/// <summary>
		/// get / sets enabled
		/// </summary>
		[ObservableProperty]
		private bool _enabled;

		/// <summary>
		/// get / sets the user
		/// </summary>
		[ObservableProperty]
		private User _user;

		/// <summary>
		/// get / sets app read all enabled
		/// </summary>
		[ObservableProperty]
		private bool _isAppReadAllEnabled;


		#endregion properties


		#region commands

		/// <summary>
		/// Provide an asynchronous command interface for the initialize ui command
		/// </summary>
		[RelayCommand]
		public async Task InitializeAsync()
		{
			if(IsBusy)
			{
				return;
			}

			try
			{
				IsBusy = true;

				Tenant tenant = await _tenantService.GetTenantAsync();

				if(tenant?.TeamsEnabled ?? false)
				{
					Enabled = true;


					await LoadDivisionsAsync();
				}
			}
			finally
			{
				IsBusy = false;
			}
		}

		/// <summary>
		/// Provide an asynchronous command interface for the create update division ui command
		/// </summary>
		/// <param name="request">A viewModel <see cref="DivisionRequestDM"/> object</param>
		[RelayCommand]
		public async Task CreateUpdateDivisionAsync(DivisionRequestDM request)
		{
			if(IsBusy)
			{
				return;
			}

			try
			{
				IsBusy = true;

				Division division;

				DivisionRequest mappedRequest = _mapper.Map<DivisionRequest>(request);

				if(string.IsNullOrEmpty(request.Id))
				{
					division = await _divisionsService.CreateDivisionAsync(mappedRequest);
				}
				else
				{
					division = await _divisionsService.UpdateDivisionAsync(request.Id, mappedRequest);
				}

				DivisionDM mappedDivision = _mapper.Map<DivisionDM>(division);

				if(mappedDivision != null)
				{
					MapEntraGroups(mappedDivision);

					Divisions.RemoveAll(div => div.Id == mappedDivision.Id);
					Divisions.Add(mappedDivision);
					Divisions = SortDivisions(Divisions);
					OnPropertyChanged(nameof(Divisions));

					NotificationHelper.RaiseSuccess(string.IsNullOrEmpty(request.Id) ? DivisionNotificationCode.Created : DivisionNotificationCode.Updated, mappedDivision);
				}
				else
				{
					NotificationHelper.RaiseError(DivisionNotificationCode.Failure);
				}
			}
			finally
			{
				IsBusy = false;
			}
		}

		/// <summary>
		/// Provide an asynchronous command interface for the toggle divisions ui command
		/// </summary>
		[RelayCommand]
		public async Task ToggleDivisionsAsync()
		{
			if(IsBusy)
			{
				return;
			}

			try
			{
				IsBusy = true;

				Tenant tenant = await _tenantService.UpdateTenantAsync(new TenantRequest { TeamsEnabled = !Enabled });

				if(tenant != null)
				{
					Enabled = tenant.TeamsEnabled;

					if(Enabled)
					{
						await LoadDivisionsAsync();
					}
					else
					{
						Divisions = new List<DivisionDM>();
					}
				}
			}
			finally
			{
				IsBusy = false;
			}
		}

		/// <summary>
		/// Provide an asynchronous command interface for the delete division ui command
		/// </summary>
		/// <param name="divisionId">The id of the division to delete</param>
		[RelayCommand]
		public async Task DeleteDivisionAsync(string divisionId)
		{
			if(IsBusy)
			{
				return;
			}

			try
			{
				IsBusy = true;

				bool deleted = await _divisionsService.DeleteDivisionAsync(divisionId);

				if(deleted)
				{
					Divisions.RemoveAll(div => div.Id == divisionId);
					OnPropertyChanged(nameof(Divisions));

					NotificationHelper.RaiseSuccess(DivisionNotificationCode.Deleted);
				}
				else
				{
					NotificationHelper.RaiseError(DivisionNotificationCode.Failure);
				}
			}
			finally
			{
				IsBusy = false;
			}
		}

		#endregion commands

		#region helpers

		private async Task LoadEntraGroupsAsync()
		{
			List<EntraGroup> entraGroups = await _appConfigurationService.ImportGroupsFromEntraAsync();

			EntraGroups = _mapper.Map<List<EntraGroupDM>>(entraGroups?.DistinctBy(group => group.ExternalGroupId).ToList())?.OrderBy(group => group.DisplayName).ToList() ?? new List<EntraGroupDM>();
		}

		private async Task LoadDivisionsAsync()
		{
			await LoadEntraGroupsAsync();

			List<Division> divisions = await _divisionsService.GetDivisionsAsync();

			if(divisions != null)
			{
				List<DivisionDM> mappedDivisions = SortDivisions(_mapper.Map<List<DivisionDM>>(divisions));

				foreach(DivisionDM division in mappedDivisions)
				{
					MapEntraGroups(division);
				}

				Divisions = mappedDivisions;
			}
		}

		/// <summary>
		///  Creates group objects based on a division's associated list of external group Ids
		/// </summary>
		/// <param name="division">The division whose groups are mapped</param>
		private void MapEntraGroups(DivisionDM division)
		{
			division.EntraGroups = EntraGroups.Where(group => division.ExternalGroupIds.Contains(group.ExternalGroupId)).ToList();
		}

		/// <summary>
		/// Adapts to a changed IsAppReadAllEnabled value.
		/// </summary>
		private async void HandleIsAppReadAllEnabledUpdated()
		{
			IsAppReadAllEnabled = _appConfigurationService.IsAppReadAllEnabled;

			if(Divisions.Count > 0 && IsAppReadAllEnabled)
			{
				await LoadEntraGroupsAsync();

				foreach(DivisionDM division in Divisions)
				{
					MapEntraGroups(division);
				}

				OnPropertyChanged(nameof(Divisions));
			}
		}

		private static List<DivisionDM> SortDivisions(List<DivisionDM> divisions)
		{
			// sort bases to the top, everyone else by name
			return divisions
				.OrderByDescending(div => div.IsBaseTenant)
				.ThenBy(div => div.Name)
				.ToList();
		}


		#endregion helpers
	}

}
