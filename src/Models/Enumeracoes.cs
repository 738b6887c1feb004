namespace JalsaFen;

/// <summary>Cabo de um tramo locado escolhido no perfil (circuitos condutores e para-raios).</summary>
public enum CaboSelecionadoTramo { Condutor1, Condutor2, PR1, PR2 }

/// <summary>Cabo a que se refere um cálculo (tabela de esticamento, trações e flechas).</summary>
public enum TipoCabo { Condutor, PR1, PR2 }

/// <summary>Tipo construtivo do cabo condutor.</summary>
public enum TipoConstrutivoCabo { CA_AAC, CAL_AAAC, CAA_ACSR }

/// <summary>Material do condutor para o cálculo térmico.</summary>
public enum MaterialCondutorEletrico { Aluminio, LigaAluminio, Cobre }

/// <summary>Origem da resistência CA do condutor no cálculo térmico.</summary>
public enum ModoResistenciaCA { PorDatasheet, PorMaterialEArea }

/// <summary>Condição da atmosfera para a radiação solar.</summary>
public enum AtmosferaSolar { Clara, Industrial }

/// <summary>Região de vento da NBR-5422 (2024).</summary>
public enum RegiaoVento2024 { NorteNordeste, SudesteCentroOeste, Sul }

/// <summary>Categoria de terreno da NBR-5422 (2024).</summary>
public enum CategoriaTerreno2024 { A, B, C, D }

/// <summary>Tipo de torre desenhada no perfil da locação.</summary>
public enum TipoTorre { Monomastro, CrossRope }
