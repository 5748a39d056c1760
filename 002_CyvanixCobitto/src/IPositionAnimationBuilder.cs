/*
 * Contract for posing a Model from a sampler at a time and writing scaled points into a caller's
 * list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Cyvanix.Cobitto
{
	public interface IPositionAnimationBuilder
	{
		void ApplyPose(PositionAnimationSampler sampler, Model model, float time);

		void WritePointsTo(List<PointDrawerVertex> list, float scale);
	}
}
