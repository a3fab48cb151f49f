/*
 * Base types that pair a model with its view model and present model lists as sections addressed
 * by IndexPath. ListViewModel keeps a flat Models list and a Sections list of lists; Reload and
 * AddModels rebuild Sections through GetSections, which by default puts the whole list into one
 * section. The two-parameter ListViewModel builds a TViewModel for a section and row by
 * reflection, passing the model and its IndexPath to a constructor of that shape.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Mobile.Core.Tools;

namespace Mobile.Core.ViewModel
{
	/// <summary>
	/// A common view model class.
	/// </summary>
	public class ViewModel<TModel>
	{
		/// <summary>
		/// Gets the model.
		/// </summary>
		public TModel Model {
			get;
			private set;
		}
				
		/// <summary>
		/// Leaves Model at its default value, for subclasses that do not pass a model.
		/// </summary>
		protected ViewModel() { }
		/// <summary>
		/// Initializes a new instance of the <see cref="Mobile.Core.ViewModel.ViewModel`1"/> class.
		/// </summary>
		/// <param name="model">Model.</param>
		public ViewModel(TModel model)
		{
			this.Model = model;
		}
		
	}
	/// <summary>
	/// Indexed view model.
	/// </summary>
	public class IndexedViewModel<TModel> : ViewModel<TModel>
	{
		public IndexPath IndexPath { get; private set; }
		protected IndexedViewModel() : base() { }

		public IndexedViewModel(TModel model, IndexPath indexPath) : base(model)
		{
			this.IndexPath = indexPath;
		}

	}
		
	public abstract partial class ListViewModel<TModel>
	{
		public List<TModel> Models { get; private set; }

		/// <summary>
		/// Reads Models only, so it reflects the flat list even if Sections differ.
		/// </summary>
		public bool IsEmpty { get { return Models.Count == 0; } }

		protected List<List<TModel>> Sections { get; set; }
			
		protected abstract Task<List<TModel>> FetchModels();

		protected ListViewModel()
		{
			Models = new List<TModel>();
		}

		public virtual async Task FetchAsync()
		{
			var models = await FetchModels();
			// ToList hands Reload a new list, separate from the one FetchModels returned.
			Reload(models.ToList());
		}

		public virtual void Reload(List<TModel> models)
		{
			Models = models;
			Sections = GetSections(models);
		}
		/// <summary>
		/// Adds the models.
		/// </summary>
		/// <param name="models">Models.</param>
		protected virtual void AddModels(List<TModel> models)
		{
			Models.AddRange(models);
			Sections = GetSections(Models);
		}

		public virtual List<List<TModel>> GetSections(List<TModel> models)
		{
			var sections = new List<List<TModel>>();
			// The section is the given list itself, not a copy, so after Reload with this default
			// Sections[0] and Models are the same list.
			sections.Add(models);
			return sections;
		}
			
		protected virtual void AddToSection(int section, IEnumerable<TModel> models)
		{
			// A section index at or past the count is ignored without error.
			if (section < Sections.Count)
			{
				Sections[section].AddRange(models);
			}
		}

		public int GetSectionsCount()
		{
			if (Sections == null)
			{
				return 0;
			}

			return Sections.Count;
		}

		public int GetRowsCount(int section)
		{
			// A null Sections or a section past the end both give 0 rows.
			return Sections?.Count > section ? Sections[section].Count : 0;
		}

		public TModel GetModel(IndexPath indexPath)
		{
			// No range check: a path outside Sections or a row past the section's end throws.
			return Sections[indexPath.Section][indexPath.Row];
		}

		public void RemoveAllModels()
		{
            Reload(new List<TModel>());

		}

		public void RemoveModel(IndexPath indexPath)
		{
			// Removal is by equality, so the first equal item is taken out of the section and of
			// Models.
			var Model = GetModel(indexPath);
			Sections[indexPath.Section].Remove(Model);
			Models.Remove(Model);
		}

		/// <summary>
		/// Where the first equal model stands in the sections; throws when no section holds it.
		/// </summary>
		public IndexPath GetModelIndexPath(TModel model)
		{
			// Sections are searched in order, so the first section and row holding an equal model
			// wins.
			for (var section = 0; section < Sections.Count; section++)
			{
				var row = Sections[section].IndexOf(model);
				if (row >= 0)
					return IndexPath.Create(section, row);
			}
			throw new ArgumentException("The model is in no section", nameof(model));
		}

		public List<IndexPath> GetModelsIndexPaths(List<TModel> models)
		{
			return models.Select(model => GetModelIndexPath(model)).ToList();
		}
	}

	public abstract class ListViewModel<TModel, TViewModel> : ListViewModel<TModel> where TViewModel : IndexedViewModel<TModel>
	{
		public virtual TViewModel GetViewModel(IndexPath indexPath)
		{
			// TViewModel needs a public constructor taking a TModel and an IndexPath, or
			// CreateInstance throws.
			return Activator.CreateInstance(typeof(TViewModel), GetModel(indexPath), indexPath) as TViewModel;
		}

		/// <summary>
		/// Return the view models.
		/// </summary>
		/// <value>The view models.</value>
		public List<TViewModel> ViewModels
		{
			get
			{
				var viewmodels = new List<TViewModel>();
				// A new view model is built per row on every read; sections of 2 and 3 rows yield
				// 5 view models in section-then-row order.
				for (int section = 0; section < GetSectionsCount(); section++)
				{
					for (int row = 0; row < GetRowsCount(section); row++)
					{
						viewmodels.Add(GetViewModel(IndexPath.Create(section, row)));
					}
				}
				return viewmodels;
			}
		}
	}
}
