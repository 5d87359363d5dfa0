// Replacement for the game framework that the manager plugs into: a game that starts and ends,
// its score, and the continue offered at game over.
using System;
using System.Diagnostics;
using UnityEngine;

namespace GameFramework
{
	public abstract class GameBehaviour : MonoBehaviour
	{
		void Awake()
		{
			Game.Instance.onGameStart += OnGameStart;
			Game.Instance.onGameOver += OnGameOver;
			OnAwake();
		}

		void Start()
		{
			OnStart();
		}

		void OnDestroy()
		{
			Game.Instance.onGameStart -= OnGameStart;
			Game.Instance.onGameOver -= OnGameOver;
			OnAwakeEnd();
		}

		protected virtual void OnAwake()
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnAwakeEnd()
		{
		}

		protected abstract void OnGameStart();
		protected abstract void OnGameOver();
	}

	public class Game
	{
		public static readonly Game Instance = new Game();

		public event Action onGameStart;
		public event Action onGameOver;
		private readonly Stopwatch playTime = new Stopwatch();

		/// <summary>
		/// Seconds played since the game started.
		/// </summary>
		public float PlayTime
		{
			get { return (float)playTime.Elapsed.TotalSeconds; }
		}

		public void StartGame()
		{
			playTime.Restart();
			onGameStart?.Invoke();
		}

		public void GameOver()
		{
			onGameOver?.Invoke();
		}
	}
}

namespace GameFramework.SimpleGame
{
	public class ScoreManager
	{
		public static readonly ScoreManager Instance = new ScoreManager();

		private static string bestScore_keySave = "ScoreManager_BestScore";

		public int Score { get; private set; }
		public bool HighScoreBeaten { get; private set; }

		public int BestScore
		{
			get { return PlayerPrefs.GetInt(bestScore_keySave, 0); }
			private set { PlayerPrefs.SetInt(bestScore_keySave, value); }
		}

		private ScoreManager()
		{
			Game.Instance.onGameStart += OnGameStart;
		}

		void OnGameStart()
		{
			Score = 0;
			HighScoreBeaten = false;
		}

		/// <summary>
		/// Past the best score, the new best is saved and HighScoreBeaten is set.
		/// </summary>
		public void AddScore(int points)
		{
			Score += points;
			if(Score > BestScore)
			{
				BestScore = Score;
				HighScoreBeaten = true;
			}
		}
	}

	public static class ContinueManager
	{
		public static event Action onContinue;
		public static event Action onGameOverConfirmed;

		public static void Continue()
		{
			onContinue?.Invoke();
		}

		/// <summary>
		/// Raises onGameOverConfirmed, then ends the game.
		/// </summary>
		public static void ConfirmGameOver()
		{
			onGameOverConfirmed?.Invoke();
			Game.Instance.GameOver();
		}
	}
}
