/*
 * Expands a graph level by level from a set of starting nodes. Subclasses supply GetNextNodeIds,
 * which gives a node's neighbour ids, and GetNodesById, which turns ids back into nodes. Each Next
 * call builds the next frontier from the ids reached out of the current one. Once the step number
 * reaches minimumLength, it also adds those ids to a set that accumulates across steps. Callers
 * loop on Next until it returns false, then read the visited ids or nodes.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace SolvoVia.Common
{
	class Graph
	{
		// node - vertex in graph
		// id - identifier of node
		// visitor - class for visiting graph nodes
		public class BreadthFirstVisitor<TKey, TNode>
		{
			protected readonly HashSet<TKey> allVisitedNodesIds;

			private List<TNode> currentNodeList;
			private int currentStepNumber;

			private readonly int minimumLength;
			private readonly int maximumLength;

			protected BreadthFirstVisitor(IEnumerable<TNode> initialNodes, int maximumLength = 10, int minimumLength = 0)
			{
				currentStepNumber = 0;
				this.maximumLength = maximumLength;
				this.minimumLength = minimumLength;

				allVisitedNodesIds = new HashSet<TKey>();
				currentNodeList = initialNodes.ToList();
			}

			protected virtual IEnumerable<TNode> GetNodesById(IEnumerable<TKey> ids)
			{
				throw new NotImplementedException();
			}

			protected virtual IEnumerable<TKey> GetNextNodeIds(TNode node)
			{
				throw new NotImplementedException();
			}

			public bool Next()
			{
				// Caps the number of expansions: with maximumLength 10, the tenth call can still
				// return true and the eleventh returns false without doing any work.
				if (currentStepNumber >= maximumLength)
				{
					return false;
				}

				currentStepNumber++;

				var nextNodesIds = new HashSet<TKey>();
				foreach (var node in currentNodeList)
				{
					var res = GetNextNodeIds(node);
					nextNodesIds.UnionWith(res);
				}

				// Ids reached before minimumLength are not recorded; with minimumLength 2, step-1
				// neighbours are left out. The initial nodes are recorded only if they are reached
				// again later.
				if (currentStepNumber >= minimumLength)
				{
					allVisitedNodesIds.UnionWith(nextNodesIds);
				}

				// An empty frontier ends the traversal, and GetCurrentNodes keeps returning the
				// previous level.
				if (nextNodesIds.Count == 0)
				{
					return false;
				}

				currentNodeList = GetNodesById(nextNodesIds).ToList();

				return true;
			}

			public IEnumerable<TNode> GetCurrentNodes()
			{
				return currentNodeList;
			}

			public int GetCurrentStepNumber()
			{
				return currentStepNumber;
			}

			public HashSet<TKey> GetAllVisitedNodesIds()
			{
				return allVisitedNodesIds;
			}

			public IEnumerable<TNode> GetAllVisitedNodes()
			{
				return GetNodesById(allVisitedNodesIds);
			}
		}
	}
}
