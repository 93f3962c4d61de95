/*
 * Keeps one alpha per visibility constraint and derives the entity's visibility from their
 * minimum. Each Set or Clear writes one slot, rescans every slot for the lowest value, and then
 * switches each Renderer on the entity's GameObject and all its descendants on or off. The entity
 * is shown unless some constraint holds it at exactly zero.
 */
using Game.Session.Entities;

namespace Game.Components
{
	/// <summary>
	/// Represents a set of alpha levels potentially affecting the visibility of an entity.
	/// </summary>
	public class VisibilityStack
	{
		public float[] alphas;
		public float minalpha;

		public VisibilityStack()
		{
			alphas = new float[(int)VisibilityConstraint.TOTAL];
			minalpha = 1.0f;

			for (int i = 0, n = alphas.Length; i < n; i++)
			{
				alphas[i] = 1.0f;
			}
		}

		/// <summary>
		/// Any slot below 1 makes this false, but a partial fade such as 0.5 still counts as
		/// visible.
		/// </summary>
		public bool IsUnconstrained { get { return minalpha == 1.0f; } }
		public bool IsVisible { get { return minalpha != 0.0f; } }

		public void Set(Entity e, VisibilityConstraint c, bool visible)
		{
			Set(e, c, visible ? 1.0f : 0.0f);
		}

		public void Set(Entity e, VisibilityConstraint c, float alpha)
		{
			alphas[(int)c] = alpha;
			RecomputeAlphaAndUpdateVisibility(e);
		}

		public float Get(VisibilityConstraint c)
		{
			return alphas[(int)c];
		}

		public void Clear(Entity e, VisibilityConstraint c)
		{
			alphas[(int)c] = 1.0f;
			RecomputeAlphaAndUpdateVisibility(e);
		}

		private void RecomputeAlphaAndUpdateVisibility(Entity e)
		{
			float lowest = 1.0f;
			for (int i = 0, n = alphas.Length; i < n; i++)
			{
				float x = alphas[i];
				if (x < lowest) { lowest = x; }
			}

			minalpha = lowest;

			SetRendererEnabled(e.go, IsVisible);
		}

		private void SetRendererEnabled(UnityEngine.GameObject go, bool value)
		{
			var rend = go.GetComponent<UnityEngine.Renderer>();
			if (rend != null) { rend.enabled = value; }

			foreach (UnityEngine.Transform child in go.transform)
			{
				SetRendererEnabled(child.gameObject, value);
			}
		}
	}
}
